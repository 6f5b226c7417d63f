/*
 * Emits a runtime class with Reflection.Emit and, when the target assembly carries a symbol
 * document, writes a readable pseudo-source listing with sequence points next to the IL so the
 * emitted code can be stepped through. CreateType caches each built type by name in a static
 * dictionary under a lock. It builds either into the shared proxy assembly or into a new assembly
 * that is saved to disk and loaded back. DefineClass defines the TypeBuilder, opens a symbol block
 * with the class signature, calls the subclass's BuildType and closes the block. From BuildType,
 * subclasses use the protected helpers, which write to the symbol document only when one exists.
 * _TypeName, _TypeAttr, _BaseType and _InterfaceTypes must be set before CreateType or
 * CreateNestedType runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Reflection.Emit;

using ZalsaTro.Reflection;
using ZalsaTro.IO;
using ZalsaTro.Strings;
using ZalsaTro.Collections;

namespace ZalsaTro.Runtime {
	public abstract class TypeBuilderWithSymInfo {

		/// <summary>
		/// The factory runs inside the lock, so two threads never build the same name twice. A
		/// later call with the same _TypeName returns the cached type even if saveToFile or
		/// emitDebugInfo differ.
		/// </summary>
		public Type CreateType(bool saveToFile = false, bool emitDebugInfo = true) {
			lock (_EmittedTypes) return _EmittedTypes.GetOrCreate(_TypeName, () => saveToFile ? CreateAndSave(emitDebugInfo) : CreateType(DynamicAssemblies.AOProxies));
		}
		/// <summary>
		/// Builds into a fresh assembly in the application's base directory, saves it as a .dll and
		/// loads that file by code base, so the returned Type comes from the loaded assembly rather
		/// than from the builder.
		/// </summary>
		private Type CreateAndSave(bool emitDebugInfo) {
			string curDir = AppDomain.CurrentDomain.BaseDirectory;
			string asnName = ("_" + _TypeName).GetValidFileName();
			var asm = new DynamicAssembly(asnName, emitDebugInfo, curDir);
			CreateType(asm);
			asm.Save();
			var asmName = new AssemblyName { CodeBase = StringPathExt.PathCombine(curDir, asnName + ".dll") };
			var loadedAsm = Assembly.Load(asmName);
			// Reflection's type-name syntax gives commas, plus signs and brackets special meaning,
			// so the name is escaped before lookup.
			return loadedAsm.GetType(EscapeTypeName(_TypeName));
		}

		private Type CreateType(DynamicAssembly asm) {
			// _Asm is assigned before anything is defined so the Sym helpers write to this
			// assembly's document; the lock serializes builders that share one module.
			lock (_Asm = asm) {
				string escTypeName = EscapeTypeName(_TypeName);
				var localType = _Asm.ModBuilder.GetType(escTypeName);		// to check if such a type is already created from a source different than _EmittedTypes, e.g. for saving built dll
				if (localType == null) {
					DefineClass();
					localType = _tb.CreateType();
				}
				return localType;
			}
		}

		/// <summary>
		/// Puts a backslash before each backslash, comma, plus sign and square bracket; for example
		/// "A+B" becomes "A\+B".
		/// </summary>
		private static string EscapeTypeName(string name) {
			return name.RegexReplace(@"(\\|\,|\+|\[|\])", "\\$1");
		}

		/// <summary>
		/// Only defines the type inside tbContainer and returns its builder without creating it, so
		/// the caller must finish both the container and the nested type.
		/// </summary>
		public TypeBuilder CreateNestedType(DynamicAssembly asm, TypeBuilder tbContainer) {
			_Asm = asm;
			_tbContainer = tbContainer;
			DefineClass();
			return _tb;
		}

		private void DefineClass() {
			var ta = _TypeAttr;
			if (_tbContainer == null)
				_tb = _Asm.ModBuilder.DefineType(_TypeName, ta, _BaseType, _InterfaceTypes);
			else {
				// The top-level visibility bits are replaced with NestedPublic, so a nested type
				// is always public within its container.
				ta = (ta & ~TypeAttributes.VisibilityMask) | TypeAttributes.NestedPublic;
				_tb = _tbContainer.DefineNestedType(_TypeName, ta, _BaseType, _InterfaceTypes);
			}

			var sig = new[] { _TypeAttr.HasFlag(TypeAttributes.Public) ? "public" : "", "class", _TypeName }.ToStringDelimited(" ");
			if (_BaseType != null && _BaseType != typeof(object))
				sig += " : " + _BaseType.GetFullName();
			if (_InterfaceTypes.CountSafe() > 0)
				sig += " implements " + _InterfaceTypes.ToStringDelimited(", ", t2 => t2.GetFullName());
			SymBlockBegin(sig);

			BuildType();

			SymBlockEnd("end class {0}", _TypeName);
		}



		/// <summary>
		/// Null when no assembly is set or the assembly has no symbol document; every Sym helper
		/// then does nothing.
		/// </summary>
		protected SymDoc SymDoc { get { return _Asm == null? null : _Asm.SymDoc; } }

		protected void SymAddTextLine() {
			if (SymDoc != null) SymDoc.AddTextLine();
		}
		protected void SymAddTextLine(string text, params object[] args) {
			if (SymDoc != null) SymDoc.AddTextLine(text, args);
		}
		/// <summary>
		/// Records a sequence point that ties the generator's current IL offset to a new document
		/// line.
		/// </summary>
		protected void SymAddSeqPoint(ILGenerator ilg, string text, params object[] args) {
			if (SymDoc != null) SymDoc.AddInstruction(ilg, text, args);
		}
		protected void SymBlockBegin(string text, params object[] args) {
			if (SymDoc != null) { SymDoc.AddTextLine(text, args); SymDoc.Indent++; }
		}
		/// <summary>
		/// Indent drops before the closing line so it aligns with the block's opening line, and a
		/// blank line follows to separate blocks.
		/// </summary>
		protected void SymBlockEnd(string text, params object[] args) {
			if (SymDoc != null) { SymDoc.Indent--; SymDoc.AddTextLine(text, args); SymDoc.AddTextLine(); }
		}



		/// <summary>
		/// HideBySig and ReuseSlot are always added. The symbol block opened here is closed only by
		/// MethodEnd, so each constructor body must finish with MethodEnd.
		/// </summary>
		protected ConstructorBuilder DefineConstructor(MethodAttributes attributes, params ParameterDesc[] prmDescs) {
			var ctor = _tb.DefineConstructor(attributes | MethodAttributes.HideBySig | MethodAttributes.ReuseSlot, CallingConventions.HasThis,
				prmDescs.ToArray(pd => pd.Type));
			ParameterDesc.SetupParameters(ctor, prmDescs);

			SymBlockBegin("{0} .ctor({0})", GetMethodAttributesStr(attributes), PrmsToStr(prmDescs));
			return ctor;
		}

		protected MethodBuilder DefineMethod(string name, MethodAttributes attributes, Type returnType, params ParameterDesc[] prmDescs) {
			// Virtual with no VtableLayoutMask bits means an override. It is defined only if the
			// base type has exactly one matching overridable method; otherwise the method returns
			// null and defines nothing, so callers must check for null.
			if ((attributes & MethodAttributes.Virtual) != 0 && (attributes & MethodAttributes.VtableLayoutMask) == 0) {
				MethodInfo mi = GetMethodForOverride(name, returnType, prmDescs);
				if (mi == null)
					return null;
			}

			var method = _tb.DefineMethod(name, attributes | MethodAttributes.HideBySig | MethodAttributes.ReuseSlot, returnType,
				prmDescs.ToArray(pd => pd.Type));
			ParameterDesc.SetupParameters(method, prmDescs);


			SymBlockBegin("{0} {0} {0}({0})", GetMethodAttributesStr(attributes), returnType.GetFullName(), name, PrmsToStr(prmDescs));
			return method;
		}

		private static string PrmsToStr(ParameterDesc[] prmDescs) {
			return prmDescs.Select(pd => pd.Type.GetFullName() + " " + pd.Name).ToStringDelimited(", ");
		}

		/// <summary>
		/// With symbols, a nop carries the "end" sequence point so a debugger can stop on the
		/// closing line before ret executes.
		/// </summary>
		protected void MethodEnd(ILGenerator ilg) {
			if (SymDoc != null) {
				SymDoc.Indent--;
				ilg.Emit(OpCodes.Nop);
				SymDoc.AddInstruction(ilg, "end");
			}
			ilg.Emit(OpCodes.Ret);
			if (SymDoc != null) SymDoc.AddTextLine();
		}



		/// <summary>
		/// The local's debug name is set only when symbols are emitted; the returned wrapper keeps
		/// the name either way.
		/// </summary>
		protected LocalBuilderWithName DeclareLocal(ILGenerator ilg, string name, Type t) {
			var lb = ilg.DeclareLocal(t);
			if (SymDoc != null) {
				SymAddTextLine("var {0} : {0}", name, t.GetFullName());
				lb.SetLocalSymInfo(name);
			}
			return new LocalBuilderWithName(lb, name);
		}

		protected FieldBuilder DefineField(TypeBuilder tb, string name, Type t, FieldAttributes a) {
			SymAddTextLine("{0} {0} {0}", GetFieldAttributesStr(a), t.GetFullName(), name);
			return tb.DefineField(name, t, a);
		}

		protected void SetCustomAttrOnType<T>(params object[] args) {
			var attr = CreateCustomAttrBuilder<T>(args);
			_tb.SetCustomAttribute(attr);
		}

		/// <summary>
		/// The constructor is looked up by the runtime types of args, so the argument values choose
		/// which attribute constructor is used.
		/// </summary>
		protected static CustomAttributeBuilder CreateCustomAttrBuilder<T>(params object[] args) {
			var t = typeof(T);
			var argTypes = Type.GetTypeArray(args);
			var ctor = t.GetConstructor(argTypes);
			return new CustomAttributeBuilder(ctor, args);
		}


		private static string GetMethodAttributesStr(MethodAttributes attributes) {
			var sb = new StringBuilder();
			AddAttrStrPart(sb, attributes, MethodAttributes.Public, "public");
			AddAttrStrPart(sb, attributes, MethodAttributes.Private, "private");
			if ((attributes & MethodAttributes.Virtual) != 0) {
				AddAttrStrPart(sb, attributes, MethodAttributes.Abstract, "abstract");
				AddAttrStrPart(sb, attributes, MethodAttributes.Final, "sealed");

				// Abstract and sealed are shown only for virtual methods; a NewSlot bit prints
				// "virtual" and its absence prints "override".
				var part = (attributes & MethodAttributes.VtableLayoutMask) != 0 ? "virtual" : "override";
				sb.AddDelimNE(" ", part);
			}
			return sb.ToString();
		}
		private static void AddAttrStrPart(StringBuilder sb, MethodAttributes attributes, MethodAttributes value, string text) {
			if ((attributes & value) != 0)
				sb.AddDelimNE(" ", text);
		}

		private static string GetFieldAttributesStr(FieldAttributes a) {
			string accessPart;
			// Only exact access values match; PrivateScope, which is zero, falls to the default
			// and gives an empty part.
			switch (a & FieldAttributes.FieldAccessMask) {
				case FieldAttributes.Private: accessPart = "private"; break;
				case FieldAttributes.Public: accessPart = "public"; break;
				case FieldAttributes.Assembly: accessPart = "internal"; break;
				case FieldAttributes.FamANDAssem: accessPart = "private protected"; break;
				case FieldAttributes.FamORAssem: accessPart = "protected internal"; break;
				case FieldAttributes.Family: accessPart = "protected"; break;
				default: accessPart = ""; break;
			}
			string otherPart;
			// Only a single flag besides the access matches a case; combinations fall to the
			// default and give an empty part.
			switch (a & ~FieldAttributes.FieldAccessMask) {
				case FieldAttributes.Static: otherPart = "static"; break;
				case FieldAttributes.InitOnly: otherPart = "readonly"; break;
				case FieldAttributes.Literal: otherPart = "literal"; break;
				case FieldAttributes.NotSerialized: otherPart = "NotSerialized"; break;
				case FieldAttributes.HasFieldRVA: otherPart = "HasFieldRVA"; break;
				case FieldAttributes.SpecialName: otherPart = "SpecialName"; break;
				case FieldAttributes.RTSpecialName: otherPart = "RTSpecialName"; break;
				case FieldAttributes.HasFieldMarshal: otherPart = "HasFieldMarshal"; break;
				case FieldAttributes.PinvokeImpl: otherPart = "PinvokeImpl"; break;
				case FieldAttributes.HasDefault: otherPart = "HasDefault"; break;
				default: otherPart = ""; break;
			}
			return accessPart.ConcatDelimited(" ", otherPart);
		}

		/// <summary>
		/// Throws ArgumentException naming the flags, the argument types and the type instead of
		/// returning null.
		/// </summary>
		protected static MethodInfo GetMethodByNameAndArgs(Type t, string name, BindingFlags flags, params Type[] argTypes) {
			var mi = t.GetMethod(name, flags, null, argTypes, null);
			if (mi == null)
				throw new ArgumentException("Method [{0}] {0}({0}) is not found in type {0}".FormatF(flags, name,
					argTypes.ToStringDelimited(", ", ta => ta.GetFullName()), t.GetFullName()));
			return mi;
		}
		/// <summary>
		/// Searches public and non-public instance methods of the base type, including inherited
		/// ones. SingleOrDefault throws if more than one method has the same name and signature.
		/// </summary>
		private MethodInfo GetMethodForOverride(string name, Type retType, ParameterDesc[] prmDescs) {
			return _tb.BaseType.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.Where(mi =>
					mi.Name == name
					&& mi.IsVirtual && !mi.IsFinal
					&& !mi.IsPrivate
					&& EqualBySig(mi, retType, prmDescs)).SingleOrDefault();
		}

		/// <summary>
		/// A null retType counts as void. Parameters must match exactly in type, with by-ref
		/// already part of ParameterType, and in the out flag.
		/// </summary>
		private static bool EqualBySig(MethodInfo mi, Type retType, ParameterDesc[] prmDescs) {
			if (mi.ReturnType != (retType ?? typeof(void))) return false;
			var prms = mi.GetParameters();
			if (prms.Length != prmDescs.CountSafe()) return false;
			for (int i = 0; i < prms.Length; i++) {
				var prm = prms[i];
				var prmDesc = prmDescs[i];
				if (prm.ParameterType != prmDesc.Type) return false;
				if (prm.IsOut != prmDesc.IsOut) return false;
			}
			return true;
		}

		/// <summary>
		/// Returns null when no cast is needed, otherwise a prefix such as "(T) " for the
		/// pseudo-source.
		/// </summary>
		protected static string GetCastObjectToTypeStr(Type srcType, Type targetType) {
			return srcType == targetType ? null : "(" + targetType.GetFullName() + ") ";
		}

		/// <summary>
		/// The sequence point is recorded before the instructions. ldarg.0 followed by a call to
		/// the base's parameterless constructor; it throws when that constructor is missing or
		/// private.
		/// </summary>
		protected void EmitCallDefaultBaseCtor(ILGenerator ilg) {
			SymAddSeqPoint(ilg, ".ctor()");
			var baseCtor = _tb.BaseType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
				null, Type.EmptyTypes, null);
			if (baseCtor == null || baseCtor.IsPrivate)
				throw new Exception("Base class {0} doesn't have public or protected constructor without parameters.".FormatF(_tb.BaseType));
			EmitUtils.EmitLdThis(ilg);
			ilg.Emit(OpCodes.Call, baseCtor);
		}



		/// <summary>
		/// Shared by every subclass and keyed only by type name, so different builders must produce
		/// distinct names.
		/// </summary>
		private static Dictionary<string, Type> _EmittedTypes = new Dictionary<string, Type>();

		/// <summary>
		/// Dots become middle dots and the parts are joined with them; if the full names are "N.T"
		/// and "N.I", prefix "P" gives "P·N·T·N·I".
		/// </summary>
		protected static string CreateTypeName(string namePrefix, Type[] interfaceTypes, Type targetType) {
			string targetTypeName = null;
			if (targetType != null)
				targetTypeName = ReplaceDots(targetType.GetFullName());
			targetTypeName = targetTypeName.ConcatDelimited("·", interfaceTypes.ToStringDelimited("·", t => ReplaceDots(t.GetFullName())));
			return namePrefix + "·" + targetTypeName;
		}

		protected static string ReplaceDots(string typeName) {
			return typeName.Replace(".", "·");
		}


		protected string _TypeName;
		protected string _ProxyName;
		protected TypeAttributes _TypeAttr;
		protected Type _BaseType;
		protected Type[] _InterfaceTypes;
		protected Type[] _TargetInterfaceTypes;

		/// <summary>
		/// Non-null only after CreateNestedType, where it makes DefineClass take the nested path.
		/// </summary>
		protected TypeBuilder _tbContainer = null;
		protected DynamicAssembly _Asm = null;
		protected TypeBuilder _tb = null;

		/// <summary>
		/// Called by DefineClass after _tb is defined and between the class block's opening and
		/// closing lines.
		/// </summary>
		protected abstract void BuildType();
	}
}
