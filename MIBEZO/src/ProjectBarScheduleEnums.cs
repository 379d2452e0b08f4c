/*
 * Row kinds for the bar schedule and the tab the quantities view opens on; both number from zero.
 */
namespace MIBEZO
{
    public enum ProjectBarScheduleRowKind
    {
        Bar,
        StoryTotal,
        GrandTotal
    }

    public enum ProjectQuantitiesInitialTab
    {
        Schedule,
        Steel,
        Concrete
    }
}
