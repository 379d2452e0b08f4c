/*
 * Holds an editable copy of the PushOver analysis settings for a property grid. The constructor
 * reads every value from the static PushOver settings, turning stored integers into a bool, an
 * axis enum and a load pattern name. ApplyToModel turns them back and writes them. The load
 * pattern is shown by name but stored by position, so the two methods convert between the 0-based
 * stored index and the 1-based pattern list.
 */
using System.ComponentModel;
using MIBEZO.Core.Model;

namespace MIBEZO
{
    /// <summary>Global axis the pushover control joint is followed along (PushOver.DisplacementDir 0, 1, 2).</summary>
    public enum PushOverDirection { X, Y, Z }

    /// <summary>
    /// Draft of the Define > PushOver Options settings for the property grid. Edits change only
    /// this object; the PushOver settings change only when ApplyToModel runs.
    /// </summary>
    public class PushOverOptionsPropertyModel
    {
        public PushOverOptionsPropertyModel()
        {
            // Only a stored 1 counts as on; ApplyToModel writes 1 or 0 back.
            Run = PushOver.Do == 1;
            // PushOver.LoadPattern is the 0-based position of the pattern in the load patterns.
            int p = PushOver.LoadPattern + 1;
            // Example: a stored 2 gives p = 3 and shows the third pattern's name. With no
            // patterns, or a position past Loads.Number, the name is empty.
            LoadPattern = p >= 1 && p <= Loads.Number ? LoadsStoreAccess.EnsureLoadPattern(p).Name : string.Empty;
            ControlJoint = PushOver.ControlJoint;
            // Stored values 0, 1 and 2 map to X, Y and Z by enum order; any other value shows as
            // X.
            Direction = (PushOver.DisplacementDir >= 0 && PushOver.DisplacementDir <= 2) ? (PushOverDirection)PushOver.DisplacementDir : PushOverDirection.X;
            MaxDisplacement = PushOver.MaxDisplacement;
            IncrementPercent = PushOver.IncreacementFactor;
            MaxSteps = PushOver.MaxIteration;
            HingeIterations = PushOver.MaxIterationMp;
            MpAccuracy = PushOver.MpAccuracy;
            // Any non-zero stored value counts as on.
            AutoSoftHinges = PushOver.AutoSoftHinges != 0;
        }

        [LangCategory("Case", "الحالة", "Загружение"), LangDisplayName("Run PushOver", "تشغيل PushOver", "Выполнять PushOver")]
        public bool Run { get; set; }

        [LangCategory("Case", "الحالة", "Загружение"), LangDisplayName("Load Pattern", "نموذج الحمولة", "Вид нагрузки"), TypeConverter(typeof(LoadPatternConverter))]
        public string LoadPattern { get; set; }

        [LangCategory("Control", "التحكم", "Контроль"), LangDisplayName("Control Joint", "العقدة المراقبة", "Контрольный узел"),
         LangDescription("Joint number; 0 uses the top corner joint of the model.", "رقم العقدة؛ 0 يستخدم عقدة الركن العلوية للنموذج.", "Номер узла; 0 — верхний угловой узел модели.")]
        public int ControlJoint { get; set; }

        [LangCategory("Control", "التحكم", "Контроль"), LangDisplayName("Direction", "الاتجاه", "Направление")]
        public PushOverDirection Direction { get; set; }

        [LangCategory("Control", "التحكم", "Контроль"), LangDisplayName("Target Displacement (mm)", "الإزاحة المستهدفة (مم)", "Целевое перемещение (мм)")]
        public double MaxDisplacement { get; set; }

        [LangCategory("Steps", "الخطوات", "Шаги"), LangDisplayName("Increment (% of target)", "الزيادة (% من الهدف)", "Приращение (% от цели)")]
        public double IncrementPercent { get; set; }

        [LangCategory("Steps", "الخطوات", "Шаги"), LangDisplayName("Maximum Steps", "أقصى عدد خطوات", "Максимум шагов")]
        public int MaxSteps { get; set; }

        [LangCategory("Hinges", "المفاصل", "Шарниры"), LangDisplayName("Hinge Iterations per Step", "تكرارات المفاصل لكل خطوة", "Итераций шарниров на шаг")]
        public int HingeIterations { get; set; }

        [LangCategory("Hinges", "المفاصل", "Шарниры"), LangDisplayName("Mp Accuracy (%)", "دقة Mp (%)", "Точность Mp (%)")]
        public double MpAccuracy { get; set; }

        [LangCategory("Hinges", "المفاصل", "Шарниры"), LangDisplayName("Auto Soft Hinges", "التليين التلقائي", "Авто мягкие шарниры")]
        public bool AutoSoftHinges { get; set; }

        /// <summary>
        /// Copies the draft into the PushOver settings. A pattern name that matches no load
        /// pattern keeps the pattern set before.
        /// </summary>
        public void ApplyToModel()
        {
            PushOver.Do = Run ? 1 : 0;
            // Patterns are searched from the first, so when two share a name the first one wins. A
            // match at i = 3 stores 2.
            for (int i = 1; i <= Loads.Number; i++)
            {
                if (LoadsStoreAccess.EnsureLoadPattern(i).Name == LoadPattern)
                {
                    PushOver.LoadPattern = i - 1;
                    break;
                }
            }
            // The remaining values are written back as they stand, with no range check. Direction
            // is stored as 0, 1 or 2 by its enum order.
            PushOver.ControlJoint = ControlJoint;
            PushOver.DisplacementDir = (int)Direction;
            PushOver.MaxDisplacement = MaxDisplacement;
            PushOver.IncreacementFactor = IncrementPercent;
            PushOver.MaxIteration = MaxSteps;
            PushOver.MaxIterationMp = HingeIterations;
            PushOver.MpAccuracy = MpAccuracy;
            PushOver.AutoSoftHinges = AutoSoftHinges ? 1 : 0;
        }
    }
}
