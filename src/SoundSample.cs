// The game's one-shot UI and game sounds. Each is played from the SoundController field of the same name
// (its FMOD event); UI_3_2_1 and UI_Champ_start are the countdown's ticks and its start.
public enum SoundSample
{
	ColorCustomize,
	DiskCustomize,
	BodyKitCustomize,
	DefaultBtn,
	HoverClip,
	SwitchPages,
	LevelUp,
	MPSubraceGO,
	MPSubraceReady,
	MPSubroomShow,
	MPTimerTick,
	ProSetup,
	VinylSelect,
	VinylCreate,
	VinylCancel,
	UI_3_2_1,
	UI_Champ_start
}
