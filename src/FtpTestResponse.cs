/*
 * FTP test outcomes; noErrors is zero, so an unset value reads as success.
 */
namespace Zaldaren.IEUpdater
{
	public enum FtpTestResponse
	{
		noErrors,
		loginFailed,
		serverDoesNotExist,
		folderDoesNotExist,
		generalError
	}
}
