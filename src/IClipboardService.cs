/*
 * Contract the shared code calls to copy text to the device clipboard.
 */
namespace GarveVo
{
	public interface IClipboardService
	{
		void CopyToClipboard(string text);
	}
}
