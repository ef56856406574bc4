using SyncMultiplayer;

namespace HUD
{
    /// <summary>
    /// A results screen of a subroom race: filled with the room once its results are validated.
    /// </summary>
    public interface IPostCombatNetworkContext
    {
        void Fill(SubroomInfo info, bool showRaceHints = true, bool top32 = false);
    }
}
