/*
 * Loads and caches the vault backdrop model and the gem-set textures and particle definitions,
 * keeping one set of each in static slots on Assets. LoadVaultAssets and LoadGemAssets dispose the
 * cached set when a different index is requested. They then create a new set, assign its index and
 * call Load. The index is assigned before Load because HandleLoad builds its file paths from it.
 * Gem loading also swaps the icon page of two title fonts held in Assets.Common, so Common must
 * already be loaded.
 */
using System.Xml.Serialization;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Audio;

using PSSCommon;

namespace Ingots
{
	public class VaultAssets : AssetSet
	{
		public Model BackgroundMesh = null;

		/// <summary>
		/// Stays -1 until Assets.LoadVaultAssets sets it; HandleLoad appends it to the model path.
		/// </summary>
		public int VaultIndex = -1;

		/// <summary>
		/// Index 3, for example, loads vaultBackdrop3; if Model.Load returns null, vaultBackdrop1
		/// is loaded instead.
		/// </summary>
		protected override void HandleLoad()
		{
			BackgroundMesh = Model.Load("/Application/Assets/Models/vaultBackdrop" + VaultIndex);
			if (BackgroundMesh == null)
				BackgroundMesh = Model.Load("/Application/Assets/Models/vaultBackdrop1");
		}
	}

	public class GemAssets : AssetSet
	{
		public HSTexture Tiles = null;
		public HSTexture ValuesGSB = null;

		public HSTexture BronzeExplosionTex = null;
		public HSTexture SilverExplosionTex = null;
		public HSTexture GoldExplosionTex = null;

		public ParticleDefinition BronzeExplosionPS = null;
		public ParticleDefinition SilverExplosionPS = null;
		public ParticleDefinition GoldExplosionPS = null;

		/// <summary>
		/// Stays -1 until Assets.LoadGemAssets sets it; HandleLoad appends it to every texture
		/// path.
		/// </summary>
		public int GemSetIndex = -1;

		protected override void HandleLoad()
		{
			HSTexture titleIconTex;

			//Load gem textures
			if (System.IO.File.Exists("/Application/Assets/Textures/Tiles" + GemSetIndex + ".png"))
			{
				// The existence check uses the .png suffix, while the loader is given the same
				// path without it.
				Tiles = HSTexture.LoadFromPNG("/Application/Assets/Textures/Tiles" + GemSetIndex, PixelFormat.None);

				// Within a set whose Tiles PNG exists, the values texture and the title icon
				// texture each fall back to set 1 on their own if their PNG is missing.
				if (System.IO.File.Exists("/Application/Assets/UI/ValuesGSB" + GemSetIndex + ".png"))
					ValuesGSB = HSTexture.LoadFromPNG("/Application/Assets/UI/ValuesGSB" + GemSetIndex, PixelFormat.None);
				else
					ValuesGSB = HSTexture.LoadFromPNG("/Application/Assets/UI/ValuesGSB" + 1, PixelFormat.None);
				
				if (System.IO.File.Exists("/Application/Assets/Fonts/TitleFontIcons" + GemSetIndex + ".png"))
					titleIconTex = HSTexture.LoadFromPNG("/Application/Assets/Fonts/TitleFontIcons" + GemSetIndex, PixelFormat.None);
				else
					titleIconTex = HSTexture.LoadFromPNG("/Application/Assets/Fonts/TitleFontIcons" + 1, PixelFormat.None);

				BronzeExplosionTex = HSTexture.LoadFromPNG("/Application/Assets/Textures/ExplosionBronze" + GemSetIndex, PixelFormat.None);
				SilverExplosionTex = HSTexture.LoadFromPNG("/Application/Assets/Textures/ExplosionSilver" + GemSetIndex, PixelFormat.None);
				GoldExplosionTex = HSTexture.LoadFromPNG("/Application/Assets/Textures/ExplosionGold" + GemSetIndex, PixelFormat.None);
			}
			else
			{
				// With no Tiles PNG for this index, every texture comes from set 1.
				Tiles = HSTexture.LoadFromPNG("/Application/Assets/Textures/Tiles" + 1, PixelFormat.None);
				ValuesGSB = HSTexture.LoadFromPNG("/Application/Assets/UI/ValuesGSB" + 1, PixelFormat.None);

				titleIconTex = HSTexture.LoadFromPNG("/Application/Assets/Fonts/TitleFontIcons" + 1, PixelFormat.None);

				BronzeExplosionTex = HSTexture.LoadFromPNG("/Application/Assets/Textures/ExplosionBronze" + 1, PixelFormat.None);
				SilverExplosionTex = HSTexture.LoadFromPNG("/Application/Assets/Textures/ExplosionSilver" + 1, PixelFormat.None);
				GoldExplosionTex = HSTexture.LoadFromPNG("/Application/Assets/Textures/ExplosionGold" + 1, PixelFormat.None);
			}
			// The basic and Japanese title fonts both take the chosen icon texture on their icon
			// page, so the font icons match the loaded gem set.
			Assets.Common.TitleFontBasic.SwapPageTexture(Assets.Common.TitleFontIconsPage, titleIconTex);
			Assets.Common.TitleFontJP.SwapPageTexture(Assets.Common.TitleFontIconsPageJP, titleIconTex);

			// The three explosion definitions share velocity, gravity, size, life and fade
			// settings. They differ only in texture, except that gold also has a z velocity range
			// of 0.2.
			BronzeExplosionPS = new ParticleDefinition();
			BronzeExplosionPS.InitialVelocity = new Vector3(0.0f, 0.0f, 0.0f);
			BronzeExplosionPS.InitialVelocityRange = new Vector3(0.2f, 0.2f, 0.0f);
			BronzeExplosionPS.Tex = BronzeExplosionTex;
			BronzeExplosionPS.Gravity = new Vector3(0.0f, -0.02f, 0.0f);
			BronzeExplosionPS.MinSize = 0.01f;
			BronzeExplosionPS.MaxSize = 0.1f;
			BronzeExplosionPS.MinLife = 70;
			BronzeExplosionPS.MaxLife = 100;
			BronzeExplosionPS.EndOfLifeFadePeriod = 20;

			SilverExplosionPS = new ParticleDefinition();
			SilverExplosionPS.InitialVelocity = new Vector3(0.0f, 0.0f, 0.0f);
			SilverExplosionPS.InitialVelocityRange = new Vector3(0.2f, 0.2f, 0.0f);
			SilverExplosionPS.Tex = SilverExplosionTex;
			SilverExplosionPS.Gravity = new Vector3(0.0f, -0.02f, 0.0f);
			SilverExplosionPS.MinSize = 0.01f;
			SilverExplosionPS.MaxSize = 0.1f;
			SilverExplosionPS.MinLife = 70;
			SilverExplosionPS.MaxLife = 100;
			SilverExplosionPS.EndOfLifeFadePeriod = 20;

			GoldExplosionPS = new ParticleDefinition();
			GoldExplosionPS.InitialVelocity = new Vector3(0.0f, 0.0f, 0.0f);
			GoldExplosionPS.InitialVelocityRange = new Vector3(0.2f, 0.2f, 0.2f);
			GoldExplosionPS.Tex = GoldExplosionTex;
			GoldExplosionPS.Gravity = new Vector3(0.0f, -0.02f, 0.0f);
			GoldExplosionPS.MinSize = 0.01f;
			GoldExplosionPS.MaxSize = 0.1f;
			GoldExplosionPS.MinLife = 70;
			GoldExplosionPS.MaxLife = 100;
			GoldExplosionPS.EndOfLifeFadePeriod = 20;
		}
	}

	/// <summary>
	/// Static slots for the loaded asset sets; Vault and Gems each hold one index at a time.
	/// </summary>
	public class Assets
	{
        static public BootAssets    Boot;
		static public CommonAssets  Common;
		
		static public VaultAssets   Vault;
		static public GemAssets     Gems;

        /// <summary>
        /// A repeat call with the same index keeps the cached set. For example, with vault 2
        /// loaded, a request for 3 disposes set 2, then creates a new set, sets its index to 3 and
        /// calls Load(null).
        /// </summary>
        static public void LoadVaultAssets(int vault_index)
        {
            if ((Vault != null) && (Vault.VaultIndex != vault_index))
            {
                Vault.Dispose();
                Vault = null;
            }

            if (Vault == null)
            {
                Vault = new VaultAssets();
                Vault.VaultIndex = vault_index;
                Vault.Load(null);
            }
        }
		/// <summary>
		/// Uses the same caching rule as LoadVaultAssets, so repeating the current gem set triggers
		/// no reload and no font swap.
		/// </summary>
		static public void LoadGemAssets(int gemSetIndex)
		{
			if((Gems != null) && (Gems.GemSetIndex != gemSetIndex))
			{
				Gems.Dispose();
				Gems = null;
			}
			
			if (Gems == null)
			{
				Gems = new GemAssets();
                Gems.GemSetIndex = gemSetIndex;
				Gems.Load(null);
			}
		}
	}
}
