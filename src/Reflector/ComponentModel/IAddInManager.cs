/*
 * Add-in manager contract: load by file name, unload, and list add-ins.
 */
namespace Reflector.ComponentModel
{
	public interface IAddInManager
	{
		IAddIn Load(string fileName);
		void Unload(IAddIn addIn);
		IAddInCollection AddIns { get; }
	}
}
