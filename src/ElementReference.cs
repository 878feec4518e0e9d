/*
 * Lets other components reach one Element from this GameObject.
 */
using UnityEngine;

public class ElementReference : MonoBehaviour {

    public Element reference;

}
