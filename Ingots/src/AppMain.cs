/*
 * Sets up and runs the Ingots app: enables telemetry, configures display, system and languages,
 * loads boot assets and shows the boot scene, then loads shaders, common, vault and gem assets,
 * text and saved game data. During the long loads, progress callbacks render frames so the boot
 * scene keeps drawing. HSSystem.Run is called only after all loading. Any exception is posted as a
 * synchronous crash telemetry event, followed by a pause.
 */
using System;

namespace Ingots
{
public class AppMain
{
    public static void Main (string[] args)
    {
	PSSCommon.TelemetryManager.EnableTelemetry("Ingots");
	try
	{		
		PSSCommon.DisplayManager.Orientation = PSSCommon.DisplayManager.DeviceOrientation.Portrait;  
        	PSSCommon.HSSystem.Init(false);  
        	PSSCommon.AccelerometerManager.Enabled = false;  

        	//Languages
        	PSSCommon.LocalisationManager.AddAllowedLanguage("EnglishUK");
        	PSSCommon.LocalisationManager.AddAllowedLanguage("EnglishUS");
        	PSSCommon.LocalisationManager.AddAllowedLanguage("French");
        	PSSCommon.LocalisationManager.AddAllowedLanguage("Italian");
        	PSSCommon.LocalisationManager.AddAllowedLanguage("Spanish");
        	PSSCommon.LocalisationManager.AddAllowedLanguage("German");
        	PSSCommon.LocalisationManager.AddAllowedLanguage("Japanese");
            PSSCommon.LocalisationManager.currentLanguage = PSSCommon.LocalisationManager.GetSystemLanguage("EnglishUK");

		//Special code for Vita, where system screen resolution is different to the game.
		if(PSSCommon.HSSystem.Device == PSSCommon.HSSystem.DeviceType.Vita)
		{
			// Overrides the Portrait orientation set above, so it must follow that assignment.
			PSSCommon.DisplayManager.Orientation = PSSCommon.DisplayManager.DeviceOrientation.Landscape;
		}
	
		//Load the boot assets now...
		Assets.Boot = new BootAssets();
		Assets.Boot.Load();


		//Boot Screen Set...


        	PSSCommon.HSScene.SetActiveScene(new BootSequenceScene());   

		// Renders the boot scene before the slow loading below starts.
		PSSCommon.Renderer.RenderFrame();
		PSSCommon.Renderer.RenderFrame();
		System.Console.WriteLine("***********First Frame");

		//Now load the rest of the assets..

		PSSCommon.Shaders.LoadProgressCallback shaderLoadProgress = delegate() { PSSCommon.Renderer.RenderFrame(); };
		PSSCommon.Shaders.LoadOtherShaders(shaderLoadProgress);

		Assets.Common = new CommonAssets();

		PSSCommon.AssetSet.LoadProgressCallback assetLoadProgress = delegate(){ PSSCommon.Renderer.RenderFrame(); };
        	Assets.Common.Load(assetLoadProgress); 

        	Assets.LoadVaultAssets(2);
   
        	Assets.LoadGemAssets(1);

        	//Text Files
        	PSSCommon.LocalisationManager.LoadTextDB( "/Application/Assets/Localisation/IngotsTextDB.csv" );  

        
        	PSSCommon.DebugComms.Init();

        	//Other settings

        	PSSCommon.Renderer.lockTo30FPS = true;
        	PSSCommon.Shaders.AllowedRenderingFeatures = PSSCommon.Shaders.RenderingFeatures.Default;    

		//Execute
        	GameState.LoadGameData();
        	
		PSSCommon.Renderer.RenderFrame();

        	PSSCommon.HSSystem.Run();
	}
	catch(Exception e)
	{
	    try
	    {
		// Summary is the exception type name, with " : " and the message appended only when the
		// message is non-empty, e.g. "IOException : disk full".
		PSSCommon.TelemetryManager.PostEventSync(new string[] {"Event", "Crash", "Summary", e.GetType().Name + ((e.Message != null && e.Message.Length > 0) ? " : " + e.Message : ""), "Details", e.ToString()});
				    	
		//Chill out for a bit, so the Crash data can be posted properly.
		for(int i=0; i<100; i++)
		{
			// 100 sleeps of 100 ms give about 10 seconds.
			System.Threading.Thread.Sleep(100);
		}							    	
    	    }
    	    catch(Exception)
    	    {
    	    }	    	
    	}
    }
}
}
