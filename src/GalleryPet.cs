/*
 * Serializable record pairing a pet's ID and prefab ID with its name.
 */
using System;

[Serializable]
public class GalleryPet
{
    public int PetID { get; set; }
    public int PetPrefabId { get; set; }
    public string Name { get; set; }
}
