using System;

// The wheels of a car model as flags: single wheels, axles (F, R) and all four (F_AND_R). FRONT and REAR name
// the axles as tuning targets (tyre grip); they are told apart from F and R but cover the same wheels.
[Flags]
public enum CarWheelID
{
	None = 0,
	FL = 1,
	FR = 2,
	RL = 4,
	RR = 8,

	F = FL | FR,
	R = RL | RR,
	F_AND_R = F | R,

	FRONT = 16 | F,
	REAR = 32 | R,
}
