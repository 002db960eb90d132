/*
 * Maps interface names to factory instances. Register loads a type by name, builds it through its
 * public parameterless constructor and stores it, returning false if any step fails. Registering
 * the same name again replaces the earlier factory. SetData and Create look up the name and
 * forward the call; an unknown name or any exception is swallowed, so Create then returns null.
 */
using System;
using System.Collections;

namespace Sims3.Gameplay
{
	public class ObjectFactory
	{
		private static Hashtable sObjectFactories = new Hashtable();

		public static bool Register(string interfaceName, string objectFactory)
		{
			bool flag = true;
			Type type = null;
			System.Reflection.ConstructorInfo constructorInfo = null;
			IObjectFactory objectFactory2 = null;
			try
			{
				type = Type.GetType(objectFactory);
				constructorInfo = type.GetConstructor(Type.EmptyTypes);
				objectFactory2 = (IObjectFactory)constructorInfo.Invoke(new object[0]);
			}
			catch (Exception)
			{
			}
			finally
			{
				if (type == null)
				{
					flag = false;
				}
				else if (constructorInfo == null)
				{
					flag = false;
				}
				else if (objectFactory2 == null)
				{
					flag = false;
				}
				if (flag)
				{
					sObjectFactories[interfaceName] = objectFactory2;
				}
			}
			return flag;
		}

		public static void SetData(string interfaceName, int key, object value)
		{
			try
			{
				IObjectFactory objectFactory = (IObjectFactory)sObjectFactories[interfaceName];
				if (objectFactory != null)
				{
					objectFactory.SetData(key, value);
				}
			}
			catch (Exception)
			{
			}
		}

		public static object Create(string instanceName)
		{
			object result = null;
			try
			{
				IObjectFactory objectFactory = (IObjectFactory)sObjectFactories[instanceName];
				if (objectFactory != null)
				{
					result = objectFactory.CreateObject();
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Private, so the class is used only through its static members.
		/// </summary>
		private ObjectFactory()
		{
		}
	}
}
