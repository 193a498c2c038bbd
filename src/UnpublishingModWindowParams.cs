/*
 * Carries the mod and Workshop id to unpublish, plus initial label text.
 */
using MiroRix.UI;

public class UnpublishingModWindowParams : WindowParams
{
	public ulong publishedFileId;

	public ModEntry modEntry;

	public string message = "Unpublishing mod";
}
