namespace MIBEZO
{
    public partial class SectionEditException
    {
        /// <summary>
        /// The exception message is the text in the given language (1 Arabic, 2 Russian, any other
        /// code English); all three texts stay readable through the Message* properties.
        /// </summary>
        public SectionEditException(SectionEditErrorCode code, string paramName,
                                    string messageEn, string messageAr, string messageRu, int language)
            : base(language == 1 ? messageAr : language == 2 ? messageRu : messageEn)
        {
            Code = code;
            ParamName = paramName;
            MessageEn = messageEn;
            MessageAr = messageAr;
            MessageRu = messageRu;
        }
    }
}
