/*
 * Toggles a static lock flag shared by all LockButtons and other code, swapping the icon to match.
 * The icon is set only when Lock or Unlock runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockButton : MonoBehaviour
{
    public Sprite lockedSprite, unlockedSprite;
    public Image lockImage;

    public static bool locked = true;

    public void Lock()
    {
        locked = true;
        lockImage.sprite = lockedSprite;
    }
    public void Unlock()
    {
        locked = false;
        lockImage.sprite = unlockedSprite;
    }

    public void Toggle()
    {
        if (locked)
        {
            Unlock();
        }
        else
        {
            Lock();
        }
    }
}
