/*
 * Carries the scenario file and Workshop id to unpublish, plus initial label.
 */
using MiroRix.UI;

public class UnpublishingScenarioWindowParams : WindowParams
{
	public ulong publishedFileId;

	public ScenarioFile scenarioFile;

	public string message = "Unpublishing scenario";
}
