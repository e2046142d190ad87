/*
 * Makes each click of this object's Button call PopLayoutElement on the first ScrollSnap found
 * under the enclosing Canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemoveElement : MonoBehaviour
{
    [SerializeField] private LayoutElement layoutElementPrefab;

   public void Awake()
   {

       this.GetComponent<Button>().onClick.AddListener((() =>
       {
           this.GetComponentInParent<Canvas>().GetComponentInChildren<ScrollSnap>().PopLayoutElement();
       }));
   }
}
