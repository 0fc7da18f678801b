/*
 * Keeps one object per type in the client service context's shared variable store, keyed by the
 * type's full name, so every caller asking for the same type gets the same instance. ModelFor
 * reads the entry; when it comes back null, ModelFor builds a new object, writes it back and
 * returns it. InvalidateCache removes the entry, so the next ModelFor builds a fresh object.
 */
using Dispatcher.Context;
using Garvifen.Common.BusinessObjects;

namespace Dispatcher.Controls
{
	/// <summary>
	/// Контроллер для класса VaribleCached.
	/// </summary>
	public class VariableCachedData
	{
		/// <summary>
		/// Проверяет, закэширован ли объект данных T
		/// </summary>
		/// <typeparam name="T">Тип объекта данных</typeparam>
		/// <returns>Возвращает true, если в кэше есть значение для объекта данных T, иначе false</returns>
		public static bool Contains<T>() where T : class
		{
			var type = typeof(T);
			// The lookup is by name only; for example, a type Foo in namespace A.B is stored under
			// the key "A.B.Foo".
			return ModuleContext.ClientServiceContext.AllVariables.HasVariable(type.FullName);
		}

		/// <summary>
		/// Получает закэшированный объект данных T
		/// </summary>
		/// <typeparam name="T">Тип объекта данных</typeparam>
		/// <returns>Возвращает метод в случае, когда кэш не содержит запрашиваемого объекта, возвращает метод
		/// базового класса, который создаст пустой объект указанного типа, запомнит его в кэше, а затем вернет созданный объект.
		/// </returns>
		public static T ModelFor<T>() where T : class
		{
			var type = typeof(T);
			var retValue = ModuleContext.ClientServiceContext.AllVariables.ValueFor<T>(type.FullName);
			if (retValue == null)
			{
				// T needs a public parameterless constructor; without one, Activator throws
				// MissingMethodException.
				retValue = System.Activator.CreateInstance<T>();
				ModuleContext.ClientServiceContext.AllVariables[type.FullName, VariableType.Integer] = retValue;
			}

			return retValue;
		}

		/// <summary>
		/// Получает закэшированный объект T
		/// </summary>
		/// <typeparam name="T">Тип объекта данных</typeparam>
		/// <param name="creator">Делегат, создающий объект типа T</param>
		/// <returns>Возвращает метод в случае, когда кэш не содержит запрашиваемого объекта, возвращает метод
		/// базового класса, который создаст указанный объект 'creator'-ом, запомнит его в кэше, а затем вернет созданный объект.
		/// </returns>
		public static T ModelFor<T>(System.Func<T> creator) where T : class
		{
			var type = typeof(T);
			var retValue = ModuleContext.ClientServiceContext.AllVariables.ValueFor<T>(type.FullName);
			if (retValue == null)
			{
				// A null returned by creator is stored and returned as is.
				retValue = creator();
				ModuleContext.ClientServiceContext.AllVariables[type.FullName, VariableType.Integer] = retValue;
			}

			return retValue;
		}

		public static void InvalidateCache<T>() where T : class
		{
			var type = typeof(T);
			// Removes every entry with this name, so a later ModelFor runs creation again.
			ModuleContext.ClientServiceContext.AllVariables.RemoveWhere(o => o.Name == type.FullName);
		}
	}
}
