/*
 * Server regions: NotApplicable is 0 and Unknown is pinned at 99, while the named regions count up
 * from Asia at 1, so HongKong is 17.
 */
namespace Fennelia.Networking
{
    public enum NetworkRegion
    {
        NotApplicable = 0,
        Unknown = 99,
        Asia = 1,
        Australia,
        Canada,
        Europe,
        India,
        Japan,
        Russia,
        RussiaEast,
        SouthAfrica,
        SouthAmerica,
        SouthKorea,
        Turkey,
        USAEast,
        USAWest,
        USASouthCentral,
        UnitedArabEmirates,
        HongKong
    }
}
