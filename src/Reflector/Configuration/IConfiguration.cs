/*
 * Named configuration node with child configurations and string properties. Select returns an
 * array, so one name can match several children. Add takes a name and returns a configuration, and
 * PropertyChanged uses the System.ComponentModel handler.
 */
using System.Collections;
using System.ComponentModel;

namespace Reflector.Configuration
{
	public interface IConfiguration
	{
		event PropertyChangedEventHandler PropertyChanged;

		string Name { get;}
		IConfigurationCollection Configurations { get;}

		IConfiguration[] Select(string name);

		IConfiguration Add(string name);
		void Remove(IConfiguration configuration);
		void Clear();

		void SetProperty(string name, string value);
		string GetProperty(string name);
		bool HasProperty(string name);
		void ClearProperty(string name);
		IEnumerable Properties { get;}
	}
}
