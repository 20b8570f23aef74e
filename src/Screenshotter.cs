/*
 * Pressing S saves a screenshot SizeScale times the screen resolution, always to the same file
 * name.
 */
using UnityEngine;

public class Screenshotter : MonoBehaviour
{
    public int SizeScale = 4;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.S))
        {
            Application.CaptureScreenshot("SHOT!.png", SizeScale);
            Debug.Log("SHOT SALVATO!");
        }
    }
}
