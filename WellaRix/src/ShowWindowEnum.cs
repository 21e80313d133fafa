/// <summary>
/// Show commands of user32 ShowWindow.
/// </summary>
enum ShowWindowEnum
{
	Hide = 0,
	ShowNormal = 1,
	ShowMinimized = 2,
	Maximize = 3,
	ShowNormalNoActivate = 4,
	Show = 5,
	Minimize = 6,
	ShowMinNoActivate = 7,
	ShowNoActivate = 8,
	Restore = 9,
	ShowDefault = 10,
	ForceMinimized = 11
};
