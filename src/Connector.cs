using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Silverlight
{
    /// <summary>
    /// Makes rows bindable. A data grid binds only to real properties, so for each shape of row,
    /// told by its TypeId, a type derived from BindableObject is emitted once, with a property for
    /// each column and for that column's error, has-error, has-no-errors, required and null value.
    /// </summary>
    public class Connector
    {
        private ModuleBuilder _moduleBuilder;
        private Dictionary<string, Type> _types;

        public Connector()
        {
            _types = new Dictionary<string, Type>();
        }

        /// <summary>
        /// singleRow is true when a row asks for itself and false for the lists of tables and
        /// views; both get the same object.
        /// </summary>
        internal BindableObject GetBindableData(DataRow dataRow, bool singleRow)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            // TypeId builds and hashes the table and column names, so it is read once.
            string typeId = dataRow.TypeId;
            Type type;

            if (!_types.TryGetValue(typeId, out type))
            {
                type = CreateType(typeId, dataRow);
                _types.Add(typeId, type);
            }

            return (BindableObject)Activator.CreateInstance(type, dataRow);
        }

        /// <summary>
        /// Emits a public type named by the row's TypeId, with a constructor taking the row.
        /// </summary>
        private Type CreateType(string typeId, DataRow dataRow)
        {
            if (_moduleBuilder == null)
            {
                AssemblyBuilder assemblyBuilder = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("BindableObjects"), AssemblyBuilderAccess.Run);
                _moduleBuilder = assemblyBuilder.DefineDynamicModule("BindableObjects");
            }

            TypeBuilder typeBuilder = _moduleBuilder.DefineType(typeId, TypeAttributes.Public | TypeAttributes.Class, typeof(BindableObject));
            ConstructorBuilder constructorBuilder = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(DataRow) });
            ILGenerator ilGenerator = constructorBuilder.GetILGenerator();
            ilGenerator.Emit(OpCodes.Ldarg_0);
            ilGenerator.Emit(OpCodes.Ldarg_1);
            ilGenerator.Emit(OpCodes.Call, typeof(BindableObject).GetConstructor(new[] { typeof(DataRow) }));
            ilGenerator.Emit(OpCodes.Ret);

            for (int i = 0; i < dataRow.ItemArray.Count; i++)
            {
                string columnName = dataRow.ItemArray[i].ColumnName;
                DefineProperty(typeBuilder, columnName, columnName, typeof(string), "GetValue", "SetValue");
                DefineProperty(typeBuilder, columnName + "Error", columnName, typeof(string), "GetError", null);
                DefineProperty(typeBuilder, columnName + "HasError", columnName, typeof(bool), "GetHasError", null);
                DefineProperty(typeBuilder, columnName + "HasNoErrors", columnName, typeof(bool), "GetHasNoErrors", null);
                DefineProperty(typeBuilder, columnName + "Required", columnName, typeof(bool), "GetRequired", null);
                DefineProperty(typeBuilder, columnName + "NullValue", columnName, typeof(string), "GetDataSourceNullValue", "SetDataSourceNullValue");
            }

            return typeBuilder.CreateType();
        }

        /// <summary>
        /// The getter calls BindableObject's method getterName with the column name; the setter,
        /// where there is one, calls setterName with the column name and the value.
        /// </summary>
        private static void DefineProperty(TypeBuilder typeBuilder, string propertyName, string columnName, Type propertyType, string getterName, string setterName)
        {
            PropertyBuilder propertyBuilder = typeBuilder.DefineProperty(propertyName, PropertyAttributes.None, propertyType, null);
            MethodAttributes methodAttributes = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            MethodBuilder getMethodBuilder = typeBuilder.DefineMethod("get_" + propertyName, methodAttributes, propertyType, Type.EmptyTypes);
            ILGenerator ilGenerator = getMethodBuilder.GetILGenerator();
            ilGenerator.Emit(OpCodes.Ldarg_0);
            ilGenerator.Emit(OpCodes.Ldstr, columnName);
            ilGenerator.Emit(OpCodes.Call, typeof(BindableObject).GetMethod(getterName, bindingFlags));
            ilGenerator.Emit(OpCodes.Ret);
            propertyBuilder.SetGetMethod(getMethodBuilder);

            if (setterName != null)
            {
                MethodBuilder setMethodBuilder = typeBuilder.DefineMethod("set_" + propertyName, methodAttributes, null, new[] { propertyType });
                ilGenerator = setMethodBuilder.GetILGenerator();
                ilGenerator.Emit(OpCodes.Ldarg_0);
                ilGenerator.Emit(OpCodes.Ldstr, columnName);
                ilGenerator.Emit(OpCodes.Ldarg_1);
                ilGenerator.Emit(OpCodes.Call, typeof(BindableObject).GetMethod(setterName, bindingFlags));
                ilGenerator.Emit(OpCodes.Ret);
                propertyBuilder.SetSetMethod(setMethodBuilder);
            }
        }
    }
}
