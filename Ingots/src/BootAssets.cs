/*
 * Holds the two textures needed for booting; HandleLoad fills both from PNG files under
 * /Application/Assets/UI.
 */
using PSSCommon;

namespace Ingots
{
public class BootAssets : AssetSet
{
    public HSTexture BootScreen;
    public HSTexture LoadIcon;
   

    protected override void HandleLoad()
    {
        BootScreen = HSTexture.LoadFromPNG("/Application/Assets/UI/BootScreen");
        LoadIcon = HSTexture.LoadFromPNG("/Application/Assets/UI/FE_LoadIcon.png");
    }

}
}
