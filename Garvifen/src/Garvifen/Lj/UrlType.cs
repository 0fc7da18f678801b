/*
 * Kinds of destination address for sending a file; Unknown is default.
 */
namespace Garvifen.Lj
{
	public enum UrlType
	{
		Unknown = 0,
		Mail = 1,
		Ftp = 2
	}
}
