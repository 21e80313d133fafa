/// <summary>
/// Handler type of CToolStripMenuItem.Submit; the MenuEventArgs carries the clicked item.
/// </summary>
delegate void MenuEventHandler(object sender, MenuEventArgs e);
