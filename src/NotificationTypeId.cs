/// <summary>
/// Byte ids of the Notification2 subclasses, as SerialiseFactory maps them; the numbers are those of
/// Notification2.Type and are stored in saves, so they must never change.
/// </summary>
public enum NotificationTypeId
{
	TechResearchComplete = 1,
	WatchtowerAttacked = 6,
	TradeContractNew = 13,
	TradeContractComplete = 14,
	MountainNaturalResourceMineVisible = 15,
	NaturalResourceGroupVisible = 17,
	NaturalResourceGroupAvaliable = 18,
	PlayerHostileDiscovered = 19,
	PlayerFriendlyDiscovered = 20,
	PlayerWarDeclared = 21,
	PlayerPeaceDeclared = 22,
	TerritoryLost = 25,
	WatchtowerCaptured = 26,
	WatchtowerLost = 27,
	TraderReputationIncreased = 28,
	RoadBridgeCompleted = 30,
	TeamStorageContribution = 31,
	RecoveredCrashedColonyShip = 32,
	WaterContentVisible = 33,
	WaterContentGroupVisible = 34,
	PlayerGainedRunestone = 35,
	SharedStoragePlacedNextToTerritory = 36,
	SharedStorageMatchBuildingConstructed = 37,
}
