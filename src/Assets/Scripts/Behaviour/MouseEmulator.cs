using UnityEngine;
using Beldero.Utils;

/// <summary>
/// The pointer of the drawing and of the sprite GUI, in world space.
/// While UserInput it follows the user's pointer (InputMT) and mouse buttons; otherwise the scenario drives it.
/// </summary>
public class MouseEmulator : MonoBehaviourSingleton<MouseEmulator>
{
    const int ButtonCount = 3;

    public bool UserInput = true;

    Vector3 pos;
    bool[] buttons = new bool[ButtonCount];
    int[] deltas = new int[ButtonCount];

    Vector3 last_screen_pos;
    int synced_frame = -1;

    void Update()
    {
        Sync();
    }

    // Reads the user's input once a frame, whoever asks first
    void Sync()
    {
        if (!UserInput)
        {
            return;
        }
        if (synced_frame == Time.frameCount)
        {
            return;
        }
        synced_frame = Time.frameCount;

        bool active = false;
        for (int i = 0; i < ButtonCount; i++)
        {
            bool pressed = Input.GetMouseButton(i);
            deltas[i] = (pressed ? 1 : 0) - (buttons[i] ? 1 : 0);
            buttons[i] = pressed;
            active |= pressed || deltas[i] != 0;
        }

        // The position set by the scenario stays until the user moves or touches
        Vector3 screen_pos = InputMT.mousePosition;
        if (active || screen_pos != last_screen_pos)
        {
            Camera cam = Camera.main;
            if (cam != null)
            {
                pos = cam.ScreenToWorldPoint(new Vector3(screen_pos.x, screen_pos.y, cam.nearClipPlane));
            }
        }
        last_screen_pos = screen_pos;
    }

    public Vector3 GetPos()
    {
        Sync();
        return pos;
    }

    public void SetPos(Vector3 world_pos)
    {
        Sync();
        pos = world_pos;
    }

    public bool GetButton(int button)
    {
        Sync();
        return buttons[button];
    }

    public bool GetButtonDown(int button)
    {
        Sync();
        return deltas[button] > 0;
    }

    public void SetButton(int button, bool pressed)
    {
        Sync();
        deltas[button] = (pressed ? 1 : 0) - (buttons[button] ? 1 : 0);
        buttons[button] = pressed;
    }

    /// <summary>
    /// 1 - the button went down this frame, -1 - went up, 0 - no change
    /// </summary>
    public void SetButtonDelta(int button, int delta)
    {
        Sync();
        deltas[button] = delta;
    }
}
