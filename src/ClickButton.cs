/*
 * Describes one HUD action button: a sprite path, the action to run, and whether the menu closes
 * after the click (true unless stated).
 */
using System;

public class ClickButton {
    public string imageName;
    public Action callback;
    public bool closeAfterClick;

    public ClickButton(string imageName, Action callback, bool closeAfterClick = true) {
        this.imageName = imageName;
        this.callback = callback;
        this.closeAfterClick = closeAfterClick;
    }
}
