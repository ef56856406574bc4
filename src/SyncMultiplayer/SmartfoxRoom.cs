using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace SyncMultiplayer
{
    /// <summary>
    /// Класс инкапсулирует информацию о комнате и позволяет строить скриптовый код в зависимости от
    /// функциональности комнаты
    /// </summary>
    public class SmartfoxRoom
    {
        public Room Room { get; private set; }

        public SmartfoxRoomOptions RoomOptions { get; private set; }

        public SmartfoxRoom(Room room, SmartfoxRoomOptions options = null)
        {
            this.Room = room;
            // Without explicit options, they are built from the room's current variables.
            this.RoomOptions = options ?? new SmartfoxRoomOptions(room);
        }
    }
}
