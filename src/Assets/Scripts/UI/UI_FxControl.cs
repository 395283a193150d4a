/*
 * Lets a caller destroy this component's whole GameObject through DestroySelf.
 */
using UnityEngine;

public class UI_FxControl : MonoBehaviour {
    public void DestroySelf() {
        Destroy(transform.gameObject);
    }
}
