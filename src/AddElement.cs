/*
 * Wires this object's Button so that each click instantiates the serialized prefab and pushes it
 * onto the first ScrollSnap found under the enclosing Canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class AddElement : MonoBehaviour
{
    [SerializeField]
    private LayoutElement layoutElementPrefab;

   public void Awake()
   {

       this.GetComponent<Button>().onClick.AddListener((() =>
       {
           LayoutElement e = Instantiate(layoutElementPrefab);
           this.GetComponentInParent<Canvas>().GetComponentInChildren<ScrollSnap>().PushLayoutElement(e);
       }));
   }
}
