public class AchievementInfo
{
	/// <summary>
	/// Each value is a bit position in saves and snapshots: keep the numbers fixed, and add new
	/// members at the end (32 at most).
	/// </summary>
	public enum Achievement
	{
		LoveAtFirstByte = 0,
		NutsABoltYou = 1,
		HeadOverWheels = 2,
		YouComputeMe = 3,
		ALotOfLove = 4,
		NoLoveLost = 5,
		WithHeavyHearts = 6,
		EveryHeartsClub = 7,
		OwnerOfALonelyHeart = 8,
		Heart2Heart = 9,
		HeartHeartHeart = 10,
		OneHitWonder = 11,
		Duet = 12,
		HarmonicTriad = 13,
		ForbiddenLove = 14,
		BatteriesNotIncluded = 15,
		Arrowed = 16,
		LovingLarge = 17,
		SwitchingTracks = 18,
		SpinMeRightRoundBaby = 19,
		FallingForYou = 20,
		ShortCircuit = 21,
		ShockAndLaw = 22,
		BeamMeUpBotty = 23,
		WalkingOnBrokenGlass = 24,
		HowDoTheyWork = 25,
		SmoothMove = 26
	}
}
