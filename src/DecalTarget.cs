/*
 * Marks objects that decals may cover; the field stops duplicate collection.
 */
using UnityEngine;

public class DecalTarget : MonoBehaviour {

    public uint collectionAlgorithmMarker;

}
