/*
 * Tells the Java interop type manager how to map Java class names in one package to managed types.
 * RegisterPackages registers the package prefix together with a lookup function. When that
 * function is first asked about a class, it builds its mapping table; each query then resolves the
 * matching managed type name through Type.GetType.
 */
using System;

namespace Java.Interop
{
	internal class __TypeRegistrations
	{
		static string[] package_com_norvevia_bluetoothcomponent_mappings;

		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages (
					new string[] {
						"com/norvevia/bluetoothcomponent",
					},
					new Converter<string, Type>[] {
						lookup_com_norvevia_bluetoothcomponent_package,
					});
		}

		/// <summary>
		/// Returns null when the Java name has no entry, so the type counts as unmapped. Otherwise
		/// Type.GetType loads the managed type by its name.
		/// </summary>
		static Type Lookup (string[] mappings, string javaType)
		{
			string managedType = TypeManager.LookupTypeMapping (mappings, javaType);
			if (managedType == null)
				return null;
			return Type.GetType (managedType);
		}

		static Type lookup_com_norvevia_bluetoothcomponent_package (string klass)
		{
			// The table is built only on the first lookup. Each entry has the form
			// "java/name:Managed.Name", and nested classes use $ on the Java side and / on the
			// managed side.
			if (package_com_norvevia_bluetoothcomponent_mappings == null) {
				package_com_norvevia_bluetoothcomponent_mappings = new string[] {
					"com/norvevia/bluetoothcomponent/BluetoothConnectionThread:Norvevia.BluetoothComponent.BluetoothConnectionThread",
					"com/norvevia/bluetoothcomponent/BluetoothDeviceConnector:Norvevia.BluetoothComponent.BluetoothDeviceConnector",
					"com/norvevia/bluetoothcomponent/BluetoothDeviceConnector$BluetoothConnectionHandler:Norvevia.BluetoothComponent.BluetoothDeviceConnector/BluetoothConnectionHandler",
					"com/norvevia/bluetoothcomponent/BluetoothDeviceInfo:Norvevia.BluetoothComponent.BluetoothDeviceInfo",
					"com/norvevia/bluetoothcomponent/BuildConfig:Norvevia.BluetoothComponent.BuildConfig",
					"com/norvevia/bluetoothcomponent/CreateBluetoothSocketThread:Norvevia.BluetoothComponent.CreateBluetoothSocketThread",
					"com/norvevia/bluetoothcomponent/MessageCodes:Norvevia.BluetoothComponent.MessageCodes",
				};
			}

			return Lookup (package_com_norvevia_bluetoothcomponent_mappings, klass);
		}
	}
}
