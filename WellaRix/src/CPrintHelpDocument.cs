/// <summary>
/// Print layout values. A page orientation is passed where the print preview takes its number of
/// copies (CCommon.SetPrintPreviewDefaults), so Portrait, the preview's usual layout, is 1: one
/// copy on upright pages, as the other books print (CPageLogins passes 1 there).
/// </summary>
internal class CPrintHelpDocument
{
	public enum PageOrientation
	{
		Portrait = 1
	}
}
