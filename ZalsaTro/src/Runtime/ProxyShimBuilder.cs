/*
 * Emits, through Reflection.Emit, a proxy type whose methods implement interface methods by
 * packing each call into a per-method nested "call info" object and passing it to a
 * subclass-defined proxy hook. For each interface method, _CreateMethod asks the subclass for a
 * CallInfoBuilder, which emits a nested type derived from _CallInfoType with an Invoke method that
 * calls the interface method on a target, plus accessors returning the involved MethodInfo
 * objects. Arguments travel in one of two modes: with _CopyValsToArray they are boxed into the
 * base type's public object[] Args and the result is read from its object Result; otherwise the
 * nested type gets one typed public field per parameter plus a typed result field. BuildType
 * copies class attributes and then runs the CreateFields, CreateConstructors and CreateMethods
 * hooks in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using ZalsaTro;
using ZalsaTro.Collections;
using ZalsaTro.Strings;
using ZalsaTro.Reflection;


namespace ZalsaTro.Runtime
{
	public abstract class ProxyShimBuilder : TypeBuilderWithSymInfo
	{
		/// <summary>
		/// When _TargetInterfaceTypes is non-null it is indexed in parallel with _InterfaceTypes,
		/// so it needs at least as many entries.
		/// </summary>
		protected void _CreateMethod_WrapInterfaces()
		{
			for (int i=0; i<_InterfaceTypes.Length; i++) {
				var itf = _InterfaceTypes[i];
				var itfTarget = (_TargetInterfaceTypes != null) ? _TargetInterfaceTypes[i] : itf;
				_CreateMethod_WrapInterface(itf, itfTarget);
			}
		}

		private void _CreateMethod_WrapInterface(Type interfaceType, Type targetInterfaceType)
		{
			bool sameItfs = (interfaceType == targetInterfaceType);

			// With a target type, the interface map supplies the concrete implementing method for
			// each target-interface method; without one, miTarget is passed as null, so the call
			// info gets no GetTargetMethodInfo accessor.
			if (_TargetType != null) {
				var imap = _TargetType.GetInterfaceMap(targetInterfaceType);
				for (int i=0; i<imap.InterfaceMethods.Length; i++) {
					var miTargetInterface = imap.InterfaceMethods[i];
					var miTarget = imap.TargetMethods[i];
					// When the proxy-side and target-side interfaces differ, methods are paired by
					// signature rather than by position.
					var mi = !sameItfs ? FindCorrespondingMethod(interfaceType, miTargetInterface) : miTargetInterface;
					_CreateMethod(mi, miTargetInterface, miTarget, false);
				}
			} else {
				var allInterfaceMethods = interfaceType.GetMethods();
				for (int i=0; i<allInterfaceMethods.Length; i++) {
					var miInterface = allInterfaceMethods[i];
					var miTargetInterface = !sameItfs ? FindCorrespondingMethod(targetInterfaceType, miInterface) : miInterface;
					_CreateMethod(miInterface, miTargetInterface, null, false);
				}
			}
		}

		private MethodInfo FindCorrespondingMethod(Type interfaceType, MethodInfo miTargetInterface)
		{
			// First throws if no method matches; if several match, the earliest in GetMethods
			// order is used.
			return interfaceType.GetMethods().Where(mi => IsMethodInfoEqual(mi, miTargetInterface)).First();
		}

		/// <summary>
		/// Parameter attributes are part of the match, so a ref parameter and an out parameter of
		/// the same type do not match; parameter names are ignored.
		/// </summary>
		private static bool IsMethodInfoEqual(MethodInfo mi1, MethodInfo mi2)
		{
			if (mi1.Name != mi2.Name) return false;
			if (mi1.ReturnType != mi2.ReturnType) return false;
			var params1 = mi1.GetParameters();
			var params2 = mi2.GetParameters();
			if (params1.Length != params2.Length) return false;
			for (int i=0; i<params1.Length; i++) {
				var param1 = params1[i];
				var param2 = params2[i];
				if (param1.ParameterType != param2.ParameterType) return false;
				if (param1.Attributes != param2.Attributes) return false;
			}
			return true;
		}

		protected void _CreateMethod(MethodInfo miInterface, MethodInfo miTargetInterface, MethodInfo miTarget, bool isPublic)
		{
			// Each generated method gets its own nested type, named by the running counter, for
			// example "1", "2" and so on.
			_CallInfoNum++;
			var sCallInfoTypeName = "{0}".FormatF(_CallInfoNum);
			var cibuilder = CreateCallInfoBuilder();
			// The target-side interface method goes into the builder's interface slot and the
			// proxy-side method into its "real" slot, so Invoke calls the target-side signature.
			cibuilder.Init(sCallInfoTypeName, _CallInfoType, miTargetInterface, miTarget, miInterface, _CopyValsToArray);
			var ciType = cibuilder.CreateNestedType(_Asm, _tb);
			ciType.CreateType();
			// The private variant is an explicit implementation named like "Ns.IFoo::Bar" and is
			// bound to the interface method by DefineMethodOverride below; the public variant
			// takes the target's method name, so miTarget must be non-null there.
			var mthName = isPublic ? miTarget.Name : miInterface.DeclaringType.FullName + "::" + miInterface.Name;
			var mthAttrs = (isPublic ? MethodAttributes.Public : MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.NewSlot);
			var pds = miInterface.GetParameters().ToArray(pi => new ParameterDesc(pi.Name, pi.ParameterType, pi.Attributes));
			var mbMethod = DefineMethod(mthName, mthAttrs | MethodAttributes.Virtual, miInterface.ReturnType, pds);
			if (_ProxyName != null) {
				// The public variant records an empty interface name in the attribute.
				var itfName = isPublic ? "" : miInterface.DeclaringType.GetFullName(true, true);
				var mthName2 = isPublic ? miTarget.Name : miInterface.Name;
				var mthCustAttr = CreateCustomAttrBuilder<MethodTargetInfoAttribute>(_ProxyName, itfName, mthName2);
				mbMethod.SetCustomAttribute(mthCustAttr);
			}
			if (!isPublic) _tb.DefineMethodOverride(mbMethod, miInterface);
			var ilg = mbMethod.GetILGenerator();
			var lbCallInfo = DeclareLocal(ilg, "ci", ciType);
			SymAddSeqPoint(ilg, "{0} = new {0}()", lbCallInfo.Name, ciType.GetFullName(true, true));
			ilg.Emit(OpCodes.Newobj, cibuilder.cbDefault);
			ilg.EmitSt(lbCallInfo);
			AssignTarget(ilg, cibuilder, lbCallInfo);
			LocalBuilderWithName lbArgs = null;
			// In field mode, by-ref arguments are stored as pointers, so Invoke writes straight
			// into the caller's variables and nothing has to be copied back afterwards.
			if (_CopyValsToArray) {
				lbArgs = EmitCopyPrmsToObjArray(pds, cibuilder, ilg, lbCallInfo);
			} else {
				EmitCopyPrmsToFields(pds, cibuilder, ilg, lbCallInfo);
			}
			// The subclass hook runs after the arguments are stored and before any by-ref values
			// are copied back.
			CallProxy(ilg, lbCallInfo);
			if (_CopyValsToArray) {
				EmitCopyObjArrayToPrms(pds, cibuilder, ilg, lbCallInfo, lbArgs);
			}
			var mthRetTyp = mbMethod.ReturnType;
			// The result field is object in array mode and the exact return type in field mode;
			// EmitCast converts from the field type to the method's return type.
			if (mthRetTyp != typeof(void)) {
				var fiResult = cibuilder.fiResult;
				SymAddSeqPoint(ilg, "return {0}{0}.{0}", GetCastObjectToTypeStr(fiResult.FieldType, mthRetTyp), lbCallInfo.Name, fiResult.Name);
				ilg.EmitLd(lbCallInfo);
				ilg.EmitLd(fiResult);
				ilg.EmitCast(fiResult.FieldType, mthRetTyp);
			}
			MethodEnd(ilg);
		}

		protected void EmitCopyObjArrayToPrms(ParameterDesc[] pds, CallInfoBuilder ciBuilder, ILGenerator ilg, LocalBuilderWithName lbCallInfo, LocalBuilderWithName lbArgs)
		{
			// Nothing is copied back when there were no parameters (so no array exists) or when no
			// parameter is by-ref.
			if (lbArgs == null) return;
			if (!pds.Where(pd => pd.Type.IsByRef).Any()) return;
			// Args is re-read from the call info instead of reusing the local, so an array swapped
			// in by the proxy is the one that is read.
			SymAddSeqPoint(ilg, "{0} = {0}.{0}", lbArgs.Name, lbCallInfo.Name, ciBuilder.fiArgs.Name);
			ilg.EmitLd(lbCallInfo);
			ilg.EmitLd(ciBuilder.fiArgs);
			ilg.EmitSt(lbArgs);
			var cnt = pds.Length;
			var tArgsElem = lbArgs.LocalType.GetElementType();
			for (int i=0; i<cnt; i++) {
				var pd = pds[i];
				var p = pd.Type;
				// For (int a, ref string b), only index 1 is written back, as *b =
				// (string)args[1].
				if (p.IsByRef) {
					var pElem = p.GetElementType();
					SymAddSeqPoint(ilg, "{0} = {0}{0}[{0}]", pd.Name, GetCastObjectToTypeStr(tArgsElem, pElem), lbArgs.Name, i);
					ilg.EmitLd(pd);
					ilg.EmitLd(lbArgs);
					ilg.EmitLdConstInt(i);
					ilg.Emit(OpCodes.Ldelem_Ref);
					ilg.EmitCast(tArgsElem, pElem);
					ilg.EmitStInd(pElem);
				}
			}
		}

		protected void EmitCopyPrmsToFields(ParameterDesc[] pds, CallInfoBuilder ciBuilder, ILGenerator ilg, LocalBuilderWithName lbCallInfo)
		{
			// Fields is built from the target-side method's parameters and pds from the proxy-side
			// one; signature matching keeps their order and types aligned.
			for (int i = 0; i < pds.Length; i++) {
				var pd = pds[i];
				SymAddSeqPoint(ilg, "{0}.{0} = {0}", lbCallInfo.Name, ciBuilder.Fields[i].Name, pd.Name);
				ilg.EmitLd(lbCallInfo);
				ilg.EmitLd(pd);
				ilg.EmitSt(ciBuilder.Fields[i]);
			}
		}

		protected LocalBuilderWithName EmitCopyPrmsToObjArray(ParameterDesc[] pds, CallInfoBuilder ciBuilder, ILGenerator ilg, LocalBuilderWithName lbCallInfo)
		{
			int count = pds.Length;
			// With no parameters, Args is never assigned and the caller receives null.
			if (count == 0) return null;

			var lbArgs = DeclareLocal(ilg, "args", typeof(object[]));
			var tElm = lbArgs.LocalType.GetElementType();
			SymAddSeqPoint(ilg, "{0} = new {0}[{0}]", lbArgs.Name, tElm.GetFullName(true, true), count);
			ilg.EmitLdConstInt(count);
			ilg.Emit(OpCodes.Newarr, typeof(object));
			ilg.EmitSt(lbArgs);
			for (int i = 0; i < count; i++) {
				var pd = pds[i];
				// Out slots stay null because the callee has not assigned them yet; ref arguments
				// are dereferenced before boxing. For (int a, out int b, ref long c), this gives
				// args[0] = (object)a, args[2] = (object)*c, and args[1] left null.
				if (!pd.IsOut) {
					SymAddSeqPoint(ilg, "{0}[{0}] = {0}", lbArgs.Name, i, pd.Name);
					ilg.EmitLd(lbArgs);
					ilg.EmitLdConstInt(i);
					ilg.EmitLd(pd);
					var ptyp = pd.Type;
					if (ptyp.IsByRef) {
						ptyp = ptyp.GetElementType();
						ilg.EmitLdInd(ptyp);
					}
					ilg.EmitCast(ptyp, tElm);
					ilg.Emit(OpCodes.Stelem_Ref);
				}
			}
			SymAddSeqPoint(ilg, "{0}.{0} = {0}", lbCallInfo.Name, ciBuilder.fiArgs.Name, lbArgs.Name);
			ilg.EmitLd(lbCallInfo);
			ilg.EmitLd(lbArgs);
			ilg.EmitSt(ciBuilder.fiArgs);
			return lbArgs;
		}

		protected static bool IsCallInfoSupportCopyValsToArray(Type t)
		{
			// The field types must match exactly; a field typed as a derived or base type fails
			// the check.
			if (!TypeHasPublicFieldOfType(t, CallInfoBuilder.sArgs, typeof(object[]))) return false;
			if (!TypeHasPublicFieldOfType(t, CallInfoBuilder.sResult, typeof(object))) return false;
			return true;
		}

		private static bool TypeHasPublicFieldOfType(Type t, string name, Type fieldType)
		{
			var fi = t.GetField(name, BindingFlags.Public | BindingFlags.Instance);
			if (fi == null) return false;
			if (fi.FieldType != fieldType) return false;
			return true;
		}

		protected override void BuildType()
		{
			// Each attribute recorded as CustomAttributeData is rebuilt on the new type, with its
			// named arguments split into field and property lists as CustomAttributeBuilder
			// requires.
			if (_classAttributes != null) {
				foreach (var ca in _classAttributes) {
					var propInfos = new List<PropertyInfo>();
					var propVals = new List<object>();
					var fieldInfos = new List<FieldInfo>();
					var fieldVals = new List<object>();
					foreach (var na in ca.NamedArguments) {
						switch (na.MemberInfo.MemberType) {
						case MemberTypes.Field:
							fieldInfos.Add((FieldInfo)na.MemberInfo);
							fieldVals.Add(na.TypedValue.Value);
							break;
						case MemberTypes.Property:
							propInfos.Add((PropertyInfo)na.MemberInfo);
							propVals.Add(na.TypedValue.Value);
							break;
						default:
							throw new Exception("Unexpected MemberType");
						}
					}
					var cab = new CustomAttributeBuilder(ca.Constructor, ca.ConstructorArguments.ToArray(a => a.Value), propInfos.ToArray(), propVals.ToArray(), fieldInfos.ToArray(), fieldVals.ToArray());
					_tb.SetCustomAttribute(cab);
				}
			}

			CreateFields();
			SymAddTextLine();
			CreateConstructors();
			CreateMethods();
		}

		protected virtual void CreateFields()
		{
		}

		protected virtual void CreateConstructors()
		{
		}

		protected virtual void CreateMethods()
		{
		}

		/// <summary>
		/// Emits the code that hands the filled call info, stored in lbCallInfo, to the proxy.
		/// </summary>
		protected abstract void CallProxy(ILGenerator ilg, LocalBuilderWithName lbCallInfo);

		/// <summary>
		/// Runs right after the call info is created and before any arguments are stored in it.
		/// </summary>
		protected virtual void AssignTarget(ILGenerator ilg, CallInfoBuilder ciBuilder, LocalBuilderWithName lbCallInfo)
		{
		}

		protected abstract CallInfoBuilder CreateCallInfoBuilder();

		private int _CallInfoNum;
		protected Type _CallInfoType;
		protected bool _CopyValsToArray;
		protected Type _TargetType;
		protected CustomAttributeData[] _classAttributes;

		public class MethodTargetInfoAttribute : Attribute
		{
			public string proxyName;
			public string interfaceName;
			public string methodName;

			public MethodTargetInfoAttribute(string proxyName, string interfaceName, string methodName)
			{
				this.proxyName = proxyName;
				this.interfaceName = interfaceName;
				this.methodName = methodName;
			}
		}

		/// <summary>
		/// Builds the nested call-info type for one interface method: a default constructor,
		/// argument fields in field mode, Invoke, and up to three MethodInfo accessors.
		/// </summary>
		public abstract class CallInfoBuilder : TypeBuilderWithSymInfo
		{
			internal const string sInvoke = "Invoke";
			internal const string sArgs = "Args";
			internal const string sResult = "Result";

			private MethodInfo _miInterface;
			private MethodInfo _miInterfaceReal;
			private MethodInfo _miTarget;
			private MethodInfo _miGetMethodFromHandle;
			private bool _CopyValsToArray;

			public FieldBuilder[] Fields;
			public FieldInfo fiArgs;
			public FieldInfo fiResult;
			public ConstructorBuilder cbDefault;

			public void Init(string typeName, Type baseType, MethodInfo miInterface, MethodInfo miTarget, MethodInfo miInterfaceReal, bool copyValsToArray)
			{
				_BaseType = baseType;
				_miInterface = miInterface;
				_miTarget = miTarget;
				_miInterfaceReal = miInterfaceReal;
				_TypeName = TypeBuilderWithSymInfo.ReplaceDots(typeName);
				_TypeAttr = TypeAttributes.BeforeFieldInit;
				_CopyValsToArray = copyValsToArray;
				// The emitted MethodInfo accessors call
				// MethodBase.GetMethodFromHandle(RuntimeMethodHandle).
				_miGetMethodFromHandle = GetMethodByNameAndArgs(typeof(MethodBase), "GetMethodFromHandle", BindingFlags.Public | BindingFlags.Static, new Type[] { typeof(RuntimeMethodHandle) });
			}

			protected override void BuildType()
			{
				// InitTarget runs before anything else is defined on the type.
				InitTarget();
				// DebuggerStepThrough lets a debugger step over the generated plumbing.
				SetCustomAttrOnType<DebuggerStepThroughAttribute>();
				cbDefault = _tb.DefineDefaultConstructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig);
				CreateFields();
				SymAddTextLine();
				CreateMethods();
			}

			protected abstract void InitTarget();

			/// <summary>
			/// In array mode no fields are defined here, and fiArgs and fiResult are taken from the
			/// base type later, inside Invoke generation.
			/// </summary>
			private void CreateFields()
			{
				if (!_CopyValsToArray) {
					var mi = _miInterface;
					if (mi.ReturnType != typeof(void)) {
						fiResult = DefineField(_tb, "{Result}", mi.ReturnType, FieldAttributes.Public);
					}
					var parms = mi.GetParameters();
					Fields = parms.ToArray(
						pi => DefineField(_tb, "[" + pi.Name + "]", GetFieldTypeAsPtr(pi.ParameterType), FieldAttributes.Public)
					);
				}
			}

			private void CreateMethods()
			{
				_CreateMethod_Invoke();
				_CreateMethod_GetMethodInfo();
			}

			protected abstract void EmitLoadTarget(ILGenerator ilg);

			protected abstract string GetTargetName();

			protected abstract MethodBuilder CreateMethodBuilder_Invoke();

			private void _CreateMethod_Invoke()
			{
				var builderInvoke = CreateMethodBuilder_Invoke();
				// A subclass that returns null for the Invoke builder aborts the build with this
				// exception.
				if (builderInvoke == null) throw new Exception("Type '{0}' does not contain abstract method '{0}'".FormatF(_tb.BaseType.GetFullName(true, true), sInvoke));
				var ilg = builderInvoke.GetILGenerator();
				if (_CopyValsToArray) {
					_CreateMethod_Invoke_CopyVals(ilg);
				} else {
					_CreateMethod_Invoke_DirectRefs(ilg);
				}
				MethodEnd(ilg);
			}

			/// <summary>
			/// Unboxes the stored arguments into typed locals, calls the target, then boxes the
			/// result and every by-ref local, out ones included, back into the Args array.
			/// </summary>
			private void _CreateMethod_Invoke_CopyVals(ILGenerator ilg)
			{
				var parms = _miInterface.GetParameters();
				var lbParams = parms.ToArray(pi => DeclareLocal(ilg, pi.Name, GetFieldTypeAsVal(pi.ParameterType)));

				// These lookups must run before _CreateMethod and EmitCopyObjArrayToPrms read
				// fiArgs and fiResult.
				fiArgs = _tb.BaseType.GetField(sArgs);
				fiResult = _tb.BaseType.GetField(sResult);
				var tArgsElem = fiArgs.FieldType.GetElementType();
				for (int i = 0; i < lbParams.Length; i++) {
					if (!parms[i].IsOut) {
						var lb = lbParams[i];
						SymAddSeqPoint(ilg, "{0} = {0}this.{0}[{0}]", lb.Name, GetCastObjectToTypeStr(tArgsElem, lb.LocalType), fiArgs.Name, i);
						ilg.EmitLdThis();
						ilg.EmitLd(fiArgs);
						ilg.EmitLdConstInt(i);
						ilg.Emit(OpCodes.Ldelem_Ref);
						ilg.EmitCast(tArgsElem, lb.LocalType);
						ilg.EmitSt(lb);
					}
				}

				var hasRetVal = _miInterface.ReturnType != typeof(void);
				SymAddSeqPoint(ilg, "{0}{0}.{0}({0})", hasRetVal ? "this." + fiResult.Name + " = " : "", GetTargetName(), _miInterface.Name,
					lbParams.ToStringDelimited(", ", lb => lb.Name));

				// this is pushed before the target and the arguments so that it lies beneath the
				// return value for the store after the call.
				if (hasRetVal) ilg.EmitLdThis();
				EmitLoadTarget(ilg);
				ilg.Emit(OpCodes.Castclass, _miInterface.DeclaringType);
				for (int i = 0; i < lbParams.Length; i++) {
					var lb = lbParams[i];
					if (parms[i].ParameterType.IsByRef) {
						// By-ref parameters receive the address of the local, so the callee's
						// writes land in the local and are copied to Args below.
						ilg.EmitLdA(lb);
					} else {
						ilg.EmitLd(lb);
					}
				}
				ilg.Emit(OpCodes.Callvirt, _miInterface);
				if (hasRetVal) {
					ilg.EmitCast(_miInterface.ReturnType, fiResult.FieldType);
					ilg.EmitSt(fiResult);
				}

				for (int i = 0; i < lbParams.Length; i++) {
					if (parms[i].ParameterType.IsByRef) {
						var lb = lbParams[i];
						SymAddSeqPoint(ilg, "this.{0}[{0}] = {0}", fiArgs.Name, i, lb.Name);
						ilg.EmitLdThis();
						ilg.EmitLd(fiArgs);
						ilg.EmitLdConstInt(i);
						ilg.EmitLd(lb);
						ilg.EmitCast(lb.LocalType, tArgsElem);
						ilg.Emit(OpCodes.Stelem_Ref);
					}
				}
			}

			/// <summary>
			/// Passes each field as it stands; pointer fields supply addresses, so the target's
			/// writes to ref and out parameters reach the caller's variables directly.
			/// </summary>
			private void _CreateMethod_Invoke_DirectRefs(ILGenerator ilg)
			{
				var hasRetVal = _miInterface.ReturnType != typeof(void);
				SymAddSeqPoint(ilg, "{0}{0}.{0}({0})", hasRetVal ? "this." + fiResult.Name + " = " : "", GetTargetName(), _miInterface.Name,
					Fields.ToStringDelimited(", ", fb => "this." + fb.Name));

				if (hasRetVal) ilg.EmitLdThis();
				EmitLoadTarget(ilg);
				ilg.Emit(OpCodes.Castclass, _miInterface.DeclaringType);
				Fields.ProcessAll(fb =>
					{
						ilg.EmitLdThis();
						ilg.EmitLd(fb);
					}
				);
				ilg.Emit(OpCodes.Callvirt, _miInterface);
				// The typed result field matches the return type, so no cast is needed, unlike in
				// array mode.
				if (hasRetVal) ilg.EmitSt(fiResult);
			}

			private void _CreateMethod_GetMethodInfo()
			{
				_CreateMethod_GetMethodInfo("GetInterfaceMethodInfo", _miInterface);
				_CreateMethod_GetMethodInfo("GetInterfaceRealMethodInfo", _miInterfaceReal);
				_CreateMethod_GetMethodInfo("GetTargetMethodInfo", _miTarget);
			}

			private void _CreateMethod_GetMethodInfo(string name, MethodInfo mi)
			{
				// A null method, such as the target method when there is no target type, means no
				// accessor is emitted.
				if (mi == null) return;

				var miRetType = typeof(MethodInfo);
				var builderGetTargeMethod = DefineMethod(name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual, miRetType);
				if (builderGetTargeMethod == null) return;
				var ilg = builderGetTargeMethod.GetILGenerator();
				var tServRet = _miGetMethodFromHandle.ReturnType;

				SymAddSeqPoint(ilg, "return {0}__methodof({0}::{0})", GetCastObjectToTypeStr(tServRet, miRetType), mi.DeclaringType.GetFullName(true, true), mi.Name);

				// ldtoken followed by GetMethodFromHandle yields a MethodBase, which is then cast
				// to MethodInfo.
				ilg.Emit(OpCodes.Ldtoken, mi);
				ilg.Emit(OpCodes.Call, _miGetMethodFromHandle);
				ilg.EmitCast(tServRet, miRetType);
				MethodEnd(ilg);
			}

			/// <summary>
			/// The pointer form is used for field types in field mode.
			/// </summary>
			private static Type GetFieldTypeAsPtr(Type type)
			{
				return type.IsByRef ? type.GetElementType().MakePointerType() : type;
			}

			/// <summary>
			/// The element form is used for local types in array mode, where the locals hold values
			/// and the callee gets their addresses.
			/// </summary>
			private static Type GetFieldTypeAsVal(Type type)
			{
				return type.IsByRef ? type.GetElementType() : type;
			}
		}
	}
}
