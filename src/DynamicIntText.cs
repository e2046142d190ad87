/*
 * Animates a UI Text toward a target integer: setting the text property stores the target, and
 * each fixed step re-parses the shown number with AdditionalString stripped, then moves it one
 * unit toward the target several times.
 */
using UnityEngine;
using UnityEngine.UI;

public class DynamicIntText : MonoBehaviour
{
    [SerializeField]
    Text _text;

    int _targetInt;

    public bool ResetOnEnable;
    public string AdditionalString;
    private bool counting;

    private void OnEnable()
    {
        if (ResetOnEnable)
        {
            _text.text = "0" + AdditionalString;
        }
    }

    void Awake()
    {
        counting = true;
    }

    public int text
    {
        set
        {
            _targetInt = value;
            counting = true;
        }
    }

    void FixedUpdate()
    {
        if (counting)
        {

        // The shown text must be an integer once AdditionalString is removed, or int.Parse throws.
        string textString = _text.text;
            if(!string.IsNullOrEmpty(AdditionalString))
            {
                textString = _text.text.Replace(AdditionalString, "");
            }


            // The number of unit steps grows with the square root of the gap, so a gap of 100
            // closes in one fixed step while a gap of 400 moves 200.
            int diff = Mathf.Abs(int.Parse(textString) - _targetInt);
            for (int i = 0; i < Mathf.Sqrt(diff) * 10; i++)
            {
                textString = _text.text;
                if (!string.IsNullOrEmpty(AdditionalString))
                {
                    textString = _text.text.Replace(AdditionalString, "");
                }

                int currentInt = int.Parse(textString);
                int remaining = _targetInt - currentInt;

                if (Mathf.Abs(remaining)>0)
                { 
                    currentInt += (remaining > 0 ? 1 : -1);

                    _text.text = currentInt + AdditionalString;
                }
                else
                {
                    counting = false;
                    break;
                }
            }
        }
    }
}
