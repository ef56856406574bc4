namespace JukeBox
{
	// What the music plays: nothing (loading), the menus, a race, the room's idle music, a room competition.
	public enum MusicSignal
	{
		Silence,
		Menu,
		Race,
		MPIdle,
		Subrace
	}
}
