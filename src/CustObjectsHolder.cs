/*
 * Lists a model's named attach points for effects and objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustObjectsHolder : MonoBehaviour {
    public List<CustOjbect> positions;
}
