namespace PrizeFighterMod
{
    /// <summary>
    /// How a fighter boxes. It picks his name on the board, Sal's tip, the corner's advice and
    /// whether he steps back after a swing.
    /// </summary>
    internal enum Style
    {
        Journeyman,
        Jabber,
        Brawler,
        Speedster,
        Puncher,
        Wall,
        Counter,
        Pressure,
        Combo,
        Champion,
    }
}
