/*
 * Builds exception chains and checks how ErrorInfo turns them into items, messages and stack
 * lines. It also checks how the Exception extensions list inner exceptions and write an XML
 * report. Chain throws an InvalidOperationException through two frames and catches it. It then
 * wraps it in a UserException, a TargetInvocationException and a plain outer exception that is
 * never thrown. One chain therefore holds a user message, a reflection wrapper and a frameless
 * outer exception. Setup takes the chain and an optional trace of the catching site, and the
 * IErrorInfo queries read what it built.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ZalsaTro;
using Xunit;

namespace Tests
{
  /// <summary>
  /// Z1, Z2: error reports from an exception chain.
  /// </summary>
  public class ErrorTests
  {
    /// <summary>
    /// Not inlined, so ThrowInner and CallThrowInner each stay a stack frame of their own for the
    /// stack and XML asserts to find.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void ThrowInner()
    {
      // The control character stays in Message but is absent from the XML report's msg.
      throw new InvalidOperationException("disk\u0001 full");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static void CallThrowInner()
    {
      ThrowInner();
    }

    /// <summary>
    /// Returns the thrown exception, or null when action returns normally. The catch here makes
    /// Catch the last frame of the trace.
    /// </summary>
    static Exception Catch(Action action)
    {
      try {
        action();
      } catch (Exception x) {
        return x;
      }
      return null;
    }

    /// <summary>
    /// outer Exception -> TargetInvocationException -> UserException -> InvalidOperationException
    /// </summary>
    static Exception Chain(SysLogWriteFlag flag)
    {
      var inner = Catch(CallThrowInner);
      // The expected message "Saving a.txt failed: 3" shows that the second {0} receives the
      // second argument.
      var user = new UserException(inner, "Saving {0} failed: {0}", "a.txt", 3) { SysLogWrite = flag };
      return new Exception("outer", new TargetInvocationException(user));
    }

    static ErrorInfo Setup(Exception x, StackTrace catchedAt = null)
    {
      var ei = new ErrorInfo();
      ei.Setup(x, catchedAt);
      return ei;
    }

    [Fact]
    public void Setup_ItemsInnermostFirst_UserMessage_StackAndCatchSite()
    {
      var ei = Setup(Chain(SysLogWriteFlag.NoSysLog), new StackTrace());
      IErrorInfo info = ei;

      // Items run innermost first. A final catch-site item follows because a StackTrace was
      // passed.
      Assert.Equal(new[] { "System.InvalidOperationException", "ZalsaTro.UserException", "System.Reflection.TargetInvocationException", "System.Exception", ErrorInfo.CatchedBlockTitle },
        info.GetErrorInfoItemList().Select(i => i.ExTypeName));
      // The reflection wrapper is marked internal and carries an empty message.
      Assert.True(ei.ErrorInfoItems[2].IsInternal);
      Assert.Equal("", ei.ErrorInfoItems[2].Message);
      Assert.True(info.IsUserException);
      Assert.False(info.IsForLog);
      // The user message serves both display and log. GetException gives the outermost exception
      // and GetOriginalException the innermost.
      Assert.Equal("Saving a.txt failed: 3", info.GetExceptionMessage());
      Assert.Equal("Saving a.txt failed: 3", info.GetExceptionMessageLog());
      Assert.Equal("outer", info.GetException().Message);
      Assert.Equal("disk\u0001 full", info.GetOriginalException().Message);
      Assert.Contains("ThrowInner", info.GetOriginalException().StackTrace);
      Assert.Equal("Saving a.txt failed: 3", info.GetPrevException().Message);

      // The innermost trace ends at Catch, where it was caught. It has three frames, all with an
      // "at" prefix and none counted as system code.
      var stack = ei.ErrorInfoItems[0].StackLines;
      Assert.Equal(3, stack.Length);
      Assert.Contains("ThrowInner", stack[0].LineText);
      Assert.Contains("CallThrowInner", stack[1].LineText);
      Assert.Contains("Catch", stack[2].LineText);
      Assert.True(stack.All(l => l.HasAtPrefix && !l.IsSystem));
      Assert.StartsWith("at ", stack[0].GetLineText());
      Assert.Contains("Setup_ItemsInnermostFirst", ei.ErrorInfoItems.Last().GetStackText(false));
    }

    [Fact]
    public void SysLogFlags_AndPlainErrors()
    {
      Assert.True(((IErrorInfo)Setup(Chain(SysLogWriteFlag.SysLog))).IsForLog);
      Assert.True(((IErrorInfo)Setup(Chain(SysLogWriteFlag.IfHasInner))).IsForLog);
      // A UserException without an inner exception and with the default flag is not for the log.
      // With SysLog, or with IfHasInner when an inner exception exists, it is.
      Assert.False(((IErrorInfo)Setup(new UserException("bare"))).IsForLog);

      // With no UserException in the chain, display gets a message other than "outer" and the log
      // gets the innermost message. The previous exception is the unthrown outer one, so its stack
      // trace is null; a lone exception has no previous one.
      IErrorInfo plain = Setup(new Exception("outer", new ArgumentException("root cause")));
      Assert.False(plain.IsUserException);
      Assert.True(plain.IsForLog);
      Assert.NotEqual("outer", plain.GetExceptionMessage());
      Assert.Equal("root cause", plain.GetExceptionMessageLog());
      Assert.Null(plain.GetPrevException().StackTrace);
      Assert.Null(((IErrorInfo)Setup(new Exception("single"))).GetPrevException());
    }

    [Fact]
    public void StackLines_MarkSystemFrames_AddStack()
    {
      var ei = Setup(new Exception("x"));
      // The raw text holds a system frame, a frame prefixed with "в", an empty line and a rethrow
      // marker. Only the second line is not system. With system lines included, the frames are
      // shown with "at" and the leading spaces dropped.
      ei.AddStack("   at System.Reflection.RuntimeMethodInfo.Invoke()\r\nв My.Code.Run()\n\nException rethrown at [0]:\r\n");

      var lines = ei.ErrorInfoItems[0].StackLines;
      Assert.Equal(new[] { true, false, true, true }, lines.Select(l => l.IsSystem));
      Assert.Equal("at My.Code.Run()", lines[1].GetLineText());
      Assert.Equal("at My.Code.Run()", ei.ErrorInfoItems[0].GetStackText(false));
      Assert.Equal("at System.Reflection.RuntimeMethodInfo.Invoke()\r\nat My.Code.Run()\r\n\r\nException rethrown at [0]:", ei.ErrorInfoItems[0].GetStackText(true));

      // The result is type, message and the non-system stack text, joined with CRLF.
      string text = ((IErrorInfo)ei).GetExceptionMessages();
      Assert.Equal("System.Exception\r\nx\r\nat My.Code.Run()", text);
    }

    [Fact]
    public void GetExceptionMessages_SeparatesItemsAndUsesCrLf()
    {
      // The inner item comes first, with a dashed line between items, and the newline in
      // "two\nlines" comes out as CRLF.
      IErrorInfo ei = Setup(new Exception("two\nlines", new Exception("inner")));

      Assert.Equal("System.Exception\r\ninner\r\n------------------------------------------\r\nSystem.Exception\r\ntwo\r\nlines",
        ei.GetExceptionMessages());
    }

    [Fact]
    public void InnerExceptions_SkipReflectionWrappers_AndXmlReport()
    {
      var x = Chain(SysLogWriteFlag.IfHasInner);

      // The TargetInvocationException is left out of the list.
      Assert.Equal(new[] { typeof(Exception), typeof(UserException), typeof(InvalidOperationException) }, x.GetInnerExceptions().Select(e => e.GetType()));

      var xml = x.ToErrorXmlEl();
      var exceptions = xml.Element("exceptions").Elements("exception").ToArray();
      // The report lists exceptions innermost first without the wrapper. The outer exception was
      // never thrown, so its stackFrames element is empty.
      Assert.Equal(new[] { "System.InvalidOperationException", "ZalsaTro.UserException", "System.Exception" }, exceptions.Select(e => e.Element("type").Value));
      Assert.Equal("disk full", exceptions[0].Element("msg").Value);
      Assert.Equal(new[] { "Tests.ErrorTests::ThrowInner", "Tests.ErrorTests::CallThrowInner", "Tests.ErrorTests::Catch" },
        exceptions[0].Element("stackFrames").Elements("stackFrame").Select(f => f.Attribute("method").Value));
      Assert.Empty(exceptions[2].Element("stackFrames").Elements());
    }

    [DebuggerHidden]
    static void Hidden()
    {
      ThrowInner();
    }

    [Fact]
    public void XmlReport_LeavesOutHiddenAndWrapperFrames()
    {
      // The DebuggerHidden frame is left out, so ThrowInner is followed directly by Catch.
      var frames = Catch(Hidden).ToErrorXmlEl().Descendants("stackFrame").Select(f => f.Attribute("method").Value);

      Assert.Equal(new[] { "Tests.ErrorTests::ThrowInner", "Tests.ErrorTests::Catch" }, frames);

      // The file stream is reached through a runtime wrapper frame that has no method.
      var io = Catch(() => System.IO.File.ReadAllText("/no/such/file")).ToErrorXmlEl();
      // For a failed file read the report still builds and holds exactly one exception type.
      Assert.Equal("System.IO.DirectoryNotFoundException", io.Descendants("type").Single().Value);
    }
  }
}
