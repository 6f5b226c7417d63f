/*
 * Small helpers for generating IL with ILGenerator. ParameterDesc records a parameter's name, type
 * and attributes. SetupParameters gives it the IL argument index that EmitLd needs, so it must run
 * before any EmitLd for that parameter. EmitUtils picks the shortest matching opcode for argument
 * and constant loads, picks the right indirect load or store for a type, and emits field, local
 * and call instructions. Its overloads unwrap LocalBuilderWithName.
 */
#region Using directives

using System;
using System.Reflection;
using System.Reflection.Emit;

#endregion

namespace ZalsaTro.Runtime {
    public class ParameterDesc {
        public string Name;
        public Type Type;
        public ParameterAttributes Attr;
        public int? Index;

        public ParameterDesc(string name, Type type, ParameterAttributes attr = ParameterAttributes.None) {
            Name = name; Type = type; Attr = attr;
        }

        public bool IsOut { get { return (Attr & ParameterAttributes.Out) != 0; } }

        /// <summary>
        /// A null array does nothing. For a MethodBase that is none of the three builder kinds,
        /// only Index is assigned.
        /// </summary>
        public static void SetupParameters(MethodBase mbase, ParameterDesc[] prmDescs) {
            if (prmDescs == null) return;

            bool isStatic = mbase.IsStatic;
            for (int i = 0; i < prmDescs.Length; i++) {
                string prmName = prmDescs[i].Name;
                // Argument 0 of an instance method is the this reference. So the second parameter
                // (i = 1) gets Index 2 in an instance method and Index 1 in a static method.
                prmDescs[i].Index = isStatic ? i : i + 1;
                MethodBuilder mb;
                ConstructorBuilder cb;
                DynamicMethod dm;
                // DefineParameter reserves position 0 for the return value, so the first declared
                // parameter is position 1 for both static and instance methods.
                int pos = i + 1; // don't know why, but it's +1
                ParameterAttributes pa = prmDescs[i].Attr;
                if ((mb = mbase as MethodBuilder) != null)
                    mb.DefineParameter(pos, pa, prmName);
                else if ((cb = mbase as ConstructorBuilder) != null)
                    cb.DefineParameter(pos, pa, prmName);
                else if ((dm = mbase as DynamicMethod) != null)
                    dm.DefineParameter(pos, pa, prmName);
            }
        }
    }

    /// <summary>
    /// Pairs a LocalBuilder with a name. The EmitLd, EmitLdA and EmitSt overloads emit against the
    /// wrapped lb.
    /// </summary>
    public class LocalBuilderWithName {
        public LocalBuilder lb;
        public string Name;

        public LocalBuilderWithName(LocalBuilder lb, string name) {
            this.lb = lb; this.Name = name;
        }
        public Type LocalType { get { return lb.LocalType; } }
    }

    public static class EmitUtils {
        /// <summary>
        /// Uses the short ldarg.0 to ldarg.3 forms, then ldarg.s for indexes up to 255, then the
        /// full ldarg. Index 5 gives ldarg.s 5, and index 300 gives ldarg 300.
        /// </summary>
        public static void EmitLdArg(this ILGenerator ilg, int index) {
            switch (index) {
                case 0: ilg.Emit(OpCodes.Ldarg_0); break;
                case 1: ilg.Emit(OpCodes.Ldarg_1); break;
                case 2: ilg.Emit(OpCodes.Ldarg_2); break;
                case 3: ilg.Emit(OpCodes.Ldarg_3); break;
                default:
                    // ldarg.s takes an unsigned byte. Casting 200 to sbyte gives -56, whose byte
                    // pattern is still 200, so the emitted operand is correct.
                    if (index <= 255)
                        ilg.Emit(OpCodes.Ldarg_S, (sbyte)index);
                    else
                        ilg.Emit(OpCodes.Ldarg, index);
                    break;
            }
        }

        public static void EmitLdThis(this ILGenerator ilg) {
            ilg.Emit(OpCodes.Ldarg_0);
        }

        public static void EmitLd(this ILGenerator ilg, LocalBuilder lb) {
            ilg.Emit(OpCodes.Ldloc, lb);
        }

        public static void EmitLd(this ILGenerator ilg, LocalBuilderWithName lb) {
            ilg.Emit(OpCodes.Ldloc, lb.lb);
        }

        public static void EmitLd(this ILGenerator ilg, ParameterDesc pd) {
            // A null Index means SetupParameters was not run on this description.
            if (!pd.Index.HasValue)
                throw new Exception("Parameter Index is not assigned. Call ParameterDesc.SetupParameters.");
            ilg.EmitLdArg(pd.Index.Value);
        }

        public static void EmitLd(this ILGenerator ilg, FieldInfo fi) {
            ilg.Emit(fi.IsStatic ? OpCodes.Ldsfld : OpCodes.Ldfld, fi);
        }

        public static void EmitLdA(this ILGenerator ilg, LocalBuilder lb) {
            ilg.Emit(OpCodes.Ldloca, lb);
        }

        public static void EmitLdA(this ILGenerator ilg, LocalBuilderWithName lb) {
            ilg.Emit(OpCodes.Ldloca, lb.lb);
        }

        /// <summary>
        /// Example: 8 gives ldc.i4.8, and 100 gives ldc.i4.s 100. 200 lies outside the signed byte
        /// range, so it gives ldc.i4 200.
        /// </summary>
        public static void EmitLdConstInt(this ILGenerator ilg, int v) {
            switch (v) {
                case -1: ilg.Emit(OpCodes.Ldc_I4_M1); break;
                case 0: ilg.Emit(OpCodes.Ldc_I4_0); break;
                case 1: ilg.Emit(OpCodes.Ldc_I4_1); break;
                case 2: ilg.Emit(OpCodes.Ldc_I4_2); break;
                case 3: ilg.Emit(OpCodes.Ldc_I4_3); break;
                case 4: ilg.Emit(OpCodes.Ldc_I4_4); break;
                case 5: ilg.Emit(OpCodes.Ldc_I4_5); break;
                case 6: ilg.Emit(OpCodes.Ldc_I4_6); break;
                case 7: ilg.Emit(OpCodes.Ldc_I4_7); break;
                case 8: ilg.Emit(OpCodes.Ldc_I4_8); break;
                default:
                    if (v >= -128 && v <= 127)
                        ilg.Emit(OpCodes.Ldc_I4_S, (sbyte)v);
                    else
                        ilg.Emit(OpCodes.Ldc_I4, v);
                    break;
            }
        }

        /// <summary>
        /// Reference types load with ldind.ref. The listed primitives get their own opcodes, and
        /// signed and unsigned types differ because the load widens with or without sign extension.
        /// Any other value type, such as a struct, bool or char, uses ldobj.
        /// </summary>
        public static void EmitLdInd(this ILGenerator ilg, Type t) {
            OpCode? op = null;
            if (!t.IsValueType) op = OpCodes.Ldind_Ref;
            else if (t == typeof(sbyte)) op = OpCodes.Ldind_I1;
            else if (t == typeof(short)) op = OpCodes.Ldind_I2;
            else if (t == typeof(int)) op = OpCodes.Ldind_I4;
            else if (t == typeof(long) || t == typeof(ulong)) op = OpCodes.Ldind_I8;
            else if (t == typeof(byte)) op = OpCodes.Ldind_U1;
            else if (t == typeof(ushort)) op = OpCodes.Ldind_U2;
            else if (t == typeof(uint)) op = OpCodes.Ldind_U4;
            else if (t == typeof(float)) op = OpCodes.Ldind_R4;
            else if (t == typeof(double)) op = OpCodes.Ldind_R8;

            if (op != null)
                ilg.Emit(op.Value);
            else
                ilg.Emit(OpCodes.Ldobj, t);
        }

        public static void EmitSt(this ILGenerator ilg, FieldBuilder fb) {
            ilg.Emit(fb.IsStatic ? OpCodes.Stsfld : OpCodes.Stfld, fb);
        }

        public static void EmitSt(this ILGenerator ilg, LocalBuilder lb) {
            ilg.Emit(OpCodes.Stloc, lb);
        }

        public static void EmitSt(this ILGenerator ilg, LocalBuilderWithName lb) {
            ilg.Emit(OpCodes.Stloc, lb.lb);
        }

        public static void EmitSt(this ILGenerator ilg, FieldInfo fi) {
            ilg.Emit(fi.IsStatic ? OpCodes.Stsfld : OpCodes.Stfld, fi);
        }

        /// <summary>
        /// Unlike loads, signed and unsigned types of one size share a store opcode, because a
        /// store only writes the low bits. Unlisted value types use stobj.
        /// </summary>
        public static void EmitStInd(this ILGenerator ilg, Type t) {
            OpCode? op = null;
            if (!t.IsValueType) op = OpCodes.Stind_Ref;
            else if (t == typeof(sbyte) || t == typeof(byte)) op = OpCodes.Stind_I1;
            else if (t == typeof(short) || t == typeof(ushort)) op = OpCodes.Stind_I2;
            else if (t == typeof(int) || t == typeof(uint)) op = OpCodes.Stind_I4;
            else if (t == typeof(long) || t == typeof(ulong)) op = OpCodes.Stind_I8;
            else if (t == typeof(float)) op = OpCodes.Stind_R4;
            else if (t == typeof(double)) op = OpCodes.Stind_R8;

            if (op != null)
                ilg.Emit(op.Value);
            else
                ilg.Emit(OpCodes.Stobj, t);
        }

        /// <summary>
        /// The Pop drops a non-void return value, so the evaluation stack ends up the same as after
        /// a void call.
        /// </summary>
        public static void EmitCallVoid(this ILGenerator ilg, MethodInfo mi, bool callVirtual) {
            ilg.Emit(callVirtual ? OpCodes.Callvirt : OpCodes.Call, mi);
            // if non void
            if (mi.ReturnType != typeof(void)) ilg.Emit(OpCodes.Pop);
        }

        /// <summary>
        /// Handles three cases. A value type can only be boxed to object, and object is unboxed to
        /// a value type with unbox.any. Between reference types, castclass is emitted only when the
        /// target is not assignable from the source. Any other pair involving a value type throws.
        /// </summary>
        public static void EmitCast(this ILGenerator ilg, Type srcType, Type targetType) {
            if (srcType == targetType) return; // nothing to cast

            if (srcType.IsValueType) {
                if (targetType != typeof(object)) throw new Exception("targetType must be of type 'object'");
                ilg.Emit(OpCodes.Box, srcType);
            } else if (targetType.IsValueType) {
                if (srcType != typeof(object)) throw new Exception("srcType must be of type 'object'");
                ilg.Emit(OpCodes.Unbox_Any, targetType);
            } else if (!targetType.IsAssignableFrom(srcType))
                ilg.Emit(OpCodes.Castclass, targetType);
        }
    }
}
