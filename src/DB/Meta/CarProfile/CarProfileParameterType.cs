namespace DB.Meta.CarProfile
{
	// The car parameter that a setup changer sets (CarAdvancedProfilesExtensions applies each to the car's
	// description).
	public enum CarProfileParameterType
	{
		None = 0,

		// suspension
		SteerLock,
		FrontCamber,
		RearCamber,
		FrontToe,
		RearToe,
		FrontCaster,
		FrontAckerman,

		// wheels
		FrontTyrePressure,
		RearTyrePressure,
		FrontTireType,
		RearTireType,
		FrontTyreWidth,
		RearTyreWidth,
		FrontTyreProfile,
		RearTyreProfile,
		FrontDiscDiam,
		RearDiscDiam,

		// engine
		MaxTorque,
		MaxTorqueRPM,
		RevLimiter,
		TurboCharged,
		TurboPressure,
		IdleRPMTarget,
		FinRPMTarget,
		MaxRPMTarget,
		Idle100C,
		Fin100C,
		Max100C,
		IdleTorq,
		FinalValTorq,
		MaxRpMTorq,

		// transmission
		FinalDrive,
		Gear1,
		Gear2,
		Gear3,
		Gear4,
		Gear5,
		Gear6,
		ClutchMaxTorque,
		DiffType,
		DiffLockCoef,
		DiffPreload,
		DiffLockPower,
		DiffLockCoast,

		// brakes
		BrakeBalance,
		BrakeForce,
		HandbrakeForce,
	}
}
