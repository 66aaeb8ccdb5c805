/*
 * Runs every rendered frame of the attached camera through one material, in edit mode too, and
 * lets other code set or read that material's color.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostProcess : MonoBehaviour
{
    [SerializeField]
    private Material material;
    
	void OnRenderImage (RenderTexture src, RenderTexture dest) {
        Graphics.Blit(src, dest, material);
    }

    public void SetColor(Color color)
    {
        // Changes the material object itself, so every user of this same Material instance sees
        // the new color.
        material.color = color;
    }

    public Color GetColor()
    {
        return material.color;
    }

    public void Initialize(Material material)
    {
        this.material = material;
    }
}
