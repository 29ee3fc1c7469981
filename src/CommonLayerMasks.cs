/// <summary>
/// Builds physics layer masks in three steps. GameLayer gives each layer its index, 8 to 15.
/// GameLayersForMasks turns each index into a single bit, so Platform at 12 becomes 1 &lt;&lt; 12 =
/// 4096. CommonLayerMasks ORs those bits into sets for each query. CollideDuringDashMovement is
/// AlwaysCollide 512 | AlwaysKill 1024 = 1536, and KillDuringVoidDashMovement has that same value.
/// CollideDuringBaseMovement differs from its NoKill form only by the AlwaysKill bit.
/// </summary>
public enum CommonLayerMasks
{
	CollideDuringBaseMovementNoKill = ((int)GameLayersForMasks.Platform | (int)GameLayersForMasks.Blob | (int)GameLayersForMasks.DontCollideDuringDash | (int)GameLayersForMasks.AlwaysCollide),
	CollideDuringBaseMovement = ((int)GameLayersForMasks.Platform | (int)GameLayersForMasks.Blob | (int)GameLayersForMasks.DontCollideDuringDash | (int)GameLayersForMasks.AlwaysCollide | (int)GameLayersForMasks.AlwaysKill),
	CollideDuringDashMovement =((int)GameLayersForMasks.AlwaysCollide | (int)GameLayersForMasks.AlwaysKill),
	Platform = (int)GameLayersForMasks.Platform,
	Blob = (int)GameLayersForMasks.Blob,
	Camera = (int)GameLayersForMasks.Camera,
	DontCollideDuringDash = ((int)GameLayersForMasks.DontCollideDuringDash),
	ResetPlant = (int)GameLayersForMasks.ResetPlant,
	KillDuringBaseMovement = (int)GameLayersForMasks.Blob | (int)GameLayersForMasks.AlwaysKill,
	KillDuringDashMovement = (int)GameLayersForMasks.AlwaysKill,
	KillDuringVoidDashMovement = (int)GameLayersForMasks.AlwaysKill | (int)GameLayersForMasks.AlwaysCollide,
	ResetsGrounded = (int)GameLayersForMasks.AlwaysCollide
}
enum GameLayersForMasks
{
	Trigger = (1 << (int)GameLayer.Trigger),
	AlwaysCollide = (1 << (int)GameLayer.AlwaysCollide),
	AlwaysKill = (1 << (int)GameLayer.AlwaysKill),
	DontCollideDuringDash = (1 << (int)GameLayer.DontCollideDuringDash),
	Platform = (1 << (int)GameLayer.Platform),
	Blob = (1 << (int)GameLayer.Blob),
	Camera = (1 << (int)GameLayer.Camera),
	ResetPlant = (1 << (int)GameLayer.ResetPlant)
}
public enum GameLayer
{
	Trigger = 8,
	AlwaysCollide = 9,
	AlwaysKill = 10,
	DontCollideDuringDash = 11,
	Platform = 12,
	Blob = 13,
	Camera = 14,
	ResetPlant = 15
}
