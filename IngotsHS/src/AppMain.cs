/*
 * Entry point that passes its command-line arguments unchanged to Ingots.AppMain.Main.
 */
namespace Ingots_HS {
 public class AppMain {
    public static void Main(string[] args) {
      Ingots.AppMain.Main(args);
    }
 }
}
