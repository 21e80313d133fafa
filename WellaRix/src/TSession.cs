/// <summary>
/// A session on the application server: the address it was opened at, the computer and user it
/// was opened for, and what the server answered to the login.
/// </summary>
public class TSession
{
	public string m_sAddress = null;
	public string m_sProxyAppKey = null;
	public string m_sComputerUsername = null;
	public string m_sComputerPassword = null;
	public string m_sUsername = null;
	public string m_sPassword = null;
	public string m_sSession = null; // session id given by the server at login
	public string m_sCipher = null; // user's code (User@sCipher), typed to switch to this user
	public string m_sTitle = null; // user's full name
	public bool m_bAdmin = false;
	public bool m_bServiceUser = false;
}
