/*
 * Shows one of four indicator sprites for the car at index 1, chosen by rpm bands measured from
 * its red line, and hides the image outside them.
 */
using UnityEngine;
using UnityEngine.UI;

public class RPMAlert : MonoBehaviour
{
    private Vector2[] limits = new Vector2[]
    {
        new Vector2(500, 1500),
        new Vector2(1500, 2250),
        new Vector2(2250, 2750),
        new Vector2(2750, 5000)
    };

    public Sprite[] points;

    [SerializeField]
    private Image pointImage;

    private void Update()
    {
        float rpm = Manager.Instance.Cars[1].rpm;
        float redLine = Manager.Instance.Cars[1].CData.RedLine;

        for (int i = 0; i < 4; i++)
        {
            if(rpm > redLine - 2500f + limits[i].x && rpm < (redLine - 2500f + limits[i].y))
            {
                if(!pointImage.enabled)
                {
                    pointImage.enabled = true;
                }
                pointImage.sprite = points[i];
                return;
            }
        }
        pointImage.enabled = false;
    }
}
