/*
 * Opens, creates or deletes configurations by name and lists existing ones.
 */
namespace Reflector.Configuration
{
	public interface IConfigurationManager
	{
		IConfiguration Open(string name);
		IConfiguration Create(string name);
		void Delete(string name);
		IConfigurationCollection Configurations { get; }
	}
}
