/*
 * Direction of a transfer request: download or upload.
 */
namespace dalbeVia.Net.Transfer {
	public enum ERequestType
	{
		Download,
		Upload
	}
}
