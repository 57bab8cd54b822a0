/*
 * Declares a single hook for objects that render a post-process pass.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using PSSCommon;

namespace Ingots
{
	public interface IIngotsRenderPostProcess
	{
		void RenderPostProcess();
	}
}
