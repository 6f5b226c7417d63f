/*
 * Builds proxy types at run time with ZalsaTro.Runtime and checks them along with the ILGenerator
 * helpers. ForwardingProxyBuilder fills in the ProxyShimBuilder hooks: the proxy gets a public
 * object field "target" and a default constructor. Each interface method stores that field in a
 * call info and calls its Invoke. The nested ForwardingCallInfoBuilder makes that Invoke load
 * Target back as the object it calls. The tests create such a proxy, set "target" to a Calc by
 * reflection and call through ICalc. They also check a saved assembly with its pseudo-source text
 * and several small emitted methods.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using ZalsaTro;
using ZalsaTro.Runtime;
using Xunit;

namespace Tests
{
  public interface ICalc
  {
    /// <summary>
    /// The ref and out parameters check that by-reference values travel through the proxy and back.
    /// </summary>
    int Add(int a, ref int b, out string s);
    void Fail(string why);
  }

  public class Calc : ICalc
  {
    public int Add(int a, ref int b, out string s)
    {
      // b is doubled before the sum, so the caller sees the change: a=1 and b=3 give b=6 and a
      // result of 7.
      b *= 2;
      s = "sum";
      return a + b;
    }

    public void Fail(string why)
    {
      throw new InvalidOperationException(why);
    }
  }

  /// <summary>
  /// The base of the call infos that a proxy creates for each call; the proxy hands it on here.
  /// </summary>
  public abstract class CallInfo
  {
    /// <summary>
    /// The proxy fills this from its "target" field before calling Invoke.
    /// </summary>
    public object Target;
    public object[] Args;
    public object Result;
    public abstract void Invoke();
    /// <summary>
    /// Returns null unless a derived call info overrides it.
    /// </summary>
    protected internal virtual MethodInfo GetTargetMethodInfo() { return null; }
  }

  /// <summary>
  /// The library caller's part (Z9): a proxy type that implements interfaces and forwards each call
  /// through a call info to the object in its public field "target".
  /// </summary>
  public class ForwardingProxyBuilder : ProxyShimBuilder
  {
    FieldBuilder fbTarget;

    public ForwardingProxyBuilder(string name, Type itf, Type targetType, bool copyValsToArray)
    {
      _TypeName = name;
      _ProxyName = name;
      _TypeAttr = TypeAttributes.Public;
      _BaseType = typeof(object);
      _InterfaceTypes = new[] { itf };
      _TargetType = targetType;
      _CallInfoType = typeof(CallInfo);
      // Values are copied to an array only when requested and when
      // IsCallInfoSupportCopyValsToArray accepts CallInfo.
      _CopyValsToArray = copyValsToArray && IsCallInfoSupportCopyValsToArray(typeof(CallInfo));
    }

    protected override void CreateFields()
    {
      // Public, so Proxy can set it by reflection after creating the instance.
      fbTarget = DefineField(_tb, "target", typeof(object), FieldAttributes.Public);
    }

    protected override void CreateConstructors()
    {
      // A parameterless public constructor that calls object's constructor, which
      // Activator.CreateInstance needs.
      var ilg = DefineConstructor(MethodAttributes.Public).GetILGenerator();
      EmitCallDefaultBaseCtor(ilg);
      MethodEnd(ilg);
    }

    protected override void CreateMethods()
    {
      _CreateMethod_WrapInterfaces();
    }

    protected override void AssignTarget(ILGenerator ilg, CallInfoBuilder ciBuilder, LocalBuilderWithName lbCallInfo)
    {
      // The sequence point adds this line to the pseudo source. The IL then loads the call info,
      // this and this.target, and stores the value into CallInfo.Target.
      SymAddSeqPoint(ilg, "{0}.Target = this.target", lbCallInfo.Name);
      ilg.EmitLd(lbCallInfo);
      ilg.EmitLdThis();
      ilg.EmitLd(fbTarget);
      ilg.EmitSt(typeof(CallInfo).GetField("Target"));
    }

    protected override void CallProxy(ILGenerator ilg, LocalBuilderWithName lbCallInfo)
    {
      // The pseudo-source line "ci.Invoke()" that the saved-assembly test looks for comes from
      // this format.
      SymAddSeqPoint(ilg, "{0}.Invoke()", lbCallInfo.Name);
      ilg.EmitLd(lbCallInfo);
      ilg.EmitCallVoid(typeof(CallInfo).GetMethod("Invoke"), true);
    }

    protected override CallInfoBuilder CreateCallInfoBuilder()
    {
      return new ForwardingCallInfoBuilder();
    }

    class ForwardingCallInfoBuilder : CallInfoBuilder
    {
      /// <summary>
      /// Nothing to set here, because the proxy has already stored Target in the call info.
      /// </summary>
      protected override void InitTarget() { }

      /// <summary>
      /// Inside the call info's Invoke, this is the call info, so its Target field holds the object
      /// to call.
      /// </summary>
      protected override void EmitLoadTarget(ILGenerator ilg)
      {
        ilg.EmitLdThis();
        ilg.EmitLd(typeof(CallInfo).GetField("Target"));
      }

      protected override string GetTargetName() { return "this.Target"; }

      protected override MethodBuilder CreateMethodBuilder_Invoke()
      {
        // Public, virtual and returning void, so it overrides the abstract CallInfo.Invoke that
        // the proxy calls.
        return DefineMethod("Invoke", MethodAttributes.Public | MethodAttributes.Virtual, typeof(void));
      }
    }
  }

  /// <summary>
  /// A nested type with nothing in it, asked for as public.
  /// </summary>
  public class EmptyTypeBuilder : TypeBuilderWithSymInfo
  {
    public EmptyTypeBuilder() { _TypeName = "Empty"; _TypeAttr = TypeAttributes.Public; _BaseType = typeof(object); }
    /// <summary>
    /// No members, because only the nested type's public visibility is checked.
    /// </summary>
    protected override void BuildType() { }
  }

  /// <summary>
  /// Z9: dynamic assemblies, EmitUtils and the proxy types built on them.
  /// </summary>
  public class RuntimeTests
  {
    /// <summary>
    /// Creates the proxy through its default constructor and points "target" at a new Calc.
    /// </summary>
    static ICalc Proxy(Type type)
    {
      var proxy = Activator.CreateInstance(type);
      type.GetField("target").SetValue(proxy, new Calc());
      return (ICalc)proxy;
    }

    [Fact]
    public void Proxy_ForwardsRefOutAndReturnToTheTarget()
    {
      // Arguments are copied to an array: 1 + 3*2 = 7, and b is written back as 6.
      var calc = Proxy(new ForwardingProxyBuilder("Tests.CalcProxy", typeof(ICalc), typeof(Calc), true).CreateType(false, false));
      int b = 3;
      string s;

      Assert.Equal(7, calc.Add(1, ref b, out s));
      Assert.Equal(6, b);
      Assert.Equal("sum", s);
    }

    [Fact]
    public void Proxy_WithFieldsPerArgument_AndItsFrameInErrorReports()
    {
      // No target type and no array copying: 2 + 5*2 = 12, and b becomes 10.
      var calc = Proxy(new ForwardingProxyBuilder("Tests.CalcFieldProxy", typeof(ICalc), null, false).CreateType(false, false));
      int b = 5;
      string s;
      Assert.Equal(12, calc.Add(2, ref b, out s));
      Assert.Equal(10, b);

      // The exception passes through the proxy. The proxy's frame shows in the XML report under
      // the type name, with the interface in angle brackets.
      var x = Assert.Throws<InvalidOperationException>(() => calc.Fail("no"));
      var methods = x.ToErrorXmlEl().Descendants("stackFrame").Select(f => f.Attribute("method").Value).ToArray();
      Assert.Contains("Tests.CalcFieldProxy<Tests.ICalc>::Fail", methods);
    }

    [Fact]
    public void SavedAssembly_WithPseudoSource()
    {
      // Saved with pseudo source, the type lives in a non-dynamic assembly loaded from
      // _Tests.SavedCalcProxy.dll in the base folder, with a .txt of the same name beside it. The
      // call gives 2 + 1*2 = 4.
      var type = new ForwardingProxyBuilder("Tests.SavedCalcProxy", typeof(ICalc), typeof(Calc), true).CreateType(true, true);
      int b = 1;
      string s;

      Assert.Equal(4, Proxy(type).Add(2, ref b, out s));
      Assert.False(type.Assembly.IsDynamic);
      string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "_Tests.SavedCalcProxy.dll");
      Assert.Equal(dll, new Uri(type.Assembly.CodeBase).LocalPath);
      string[] source = File.ReadAllLines(Path.ChangeExtension(dll, ".txt"));
      Assert.Equal("public class Tests.SavedCalcProxy implements Tests.ICalc", source[0]);
      Assert.Contains("\tprivate sealed virtual Int32 Tests.ICalc::Add(Int32 a, Int32& b, String& s)", source.Select(l => l.Replace("System.", "")));
      Assert.Contains(source, l => l.Trim() == "ci.Invoke()");
      Assert.Equal("end class Tests.SavedCalcProxy", source.Last(l => l.Length > 0));
      // A second request with the same name returns the same type.
      Assert.Same(type, new ForwardingProxyBuilder("Tests.SavedCalcProxy", typeof(ICalc), typeof(Calc), true).CreateType());
    }

    [Fact]
    public void EmitUtils_LoadsArgsConstantsIndirectValues_StoresStaticFields_NestsTypes()
    {
      // With 300 arguments, indices 3, 200 and 299 fall in the ranges of the dedicated, one-byte
      // and full ldarg forms. Each argument holds its own index.
      var args = Enumerable.Repeat(typeof(int), 300).ToArray();
      var dm = new DynamicMethod("pick", typeof(int), args, typeof(RuntimeTests).Module);
      var ilg = dm.GetILGenerator();
      ilg.EmitLdArg(3);
      ilg.EmitLdArg(200);
      ilg.Emit(OpCodes.Add);
      ilg.EmitLdArg(299);
      ilg.Emit(OpCodes.Add);
      // The constants fall in the dedicated, one-byte and four-byte ldc.i4 ranges. The total is
      // 502 + 979 = 1481.
      foreach (int c in new[] { -1, 8, 100, -128, 1000 }) {
        ilg.EmitLdConstInt(c);
        ilg.Emit(OpCodes.Add);
      }
      ilg.Emit(OpCodes.Ret);
      var values = Enumerable.Range(0, 300).Cast<object>().ToArray();
      Assert.Equal(3 + 200 + 299 - 1 + 8 + 100 - 128 + 1000, dm.Invoke(null, values));

      // Reads a double through a reference and boxes it. DynamicMethod.Invoke takes the 2.5 from
      // the argument array.
      var box = new DynamicMethod("box", typeof(object), new[] { typeof(double).MakeByRefType() }, typeof(RuntimeTests).Module);
      ilg = box.GetILGenerator();
      ilg.EmitLdArg(0);
      ilg.EmitLdInd(typeof(double));
      ilg.EmitCast(typeof(double), typeof(object));
      ilg.Emit(OpCodes.Ret);
      Assert.Equal(2.5, box.Invoke(null, new object[] { 2.5 }));
      // A cast from int to string is refused with an Exception.
      Assert.Throws<Exception>(() => ilg.EmitCast(typeof(int), typeof(string)));

      var tb = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Tests.Holder"), AssemblyBuilderAccess.Run)
        .DefineDynamicModule("Holder").DefineType("Holder", TypeAttributes.Public);
      // A static field, so EmitSt stores without an instance; Set(42) leaves Value at 42.
      var fb = tb.DefineField("Value", typeof(int), FieldAttributes.Public | FieldAttributes.Static);
      ilg = tb.DefineMethod("Set", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(int) }).GetILGenerator();
      ilg.EmitLdArg(0);
      ilg.EmitSt(fb);
      ilg.Emit(OpCodes.Ret);
      // The nested type is made before the enclosing Holder type is created.
      Assert.True(new EmptyTypeBuilder().CreateNestedType(null, tb).IsNestedPublic);
      var holder = tb.CreateType();
      holder.GetMethod("Set").Invoke(null, new object[] { 42 });
      Assert.Equal(42, holder.GetField("Value").GetValue(null));
    }
  }
}
