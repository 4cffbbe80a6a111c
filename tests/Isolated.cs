using System;
using System.Diagnostics;
using System.Reflection;
using Xunit;

/// <summary>
/// Runs a test body in a child process of this test assembly, so every boot of the game starts
/// from fresh statics. The body is a lambda that captures nothing (or a static method).
/// </summary>
public static class Isolated
{
    public static void Run(Action body)
    {
        MethodInfo m = body.Method;
        string dll = typeof(Isolated).Assembly.Location;
        ProcessStartInfo psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        psi.ArgumentList.Add("exec");
        psi.ArgumentList.Add(dll);
        psi.ArgumentList.Add("--isolated");
        psi.ArgumentList.Add(m.MetadataToken.ToString());
        using Process p = Process.Start(psi);
        var err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        if (p.ExitCode != 0) Assert.Fail(output + err.Result);
    }

    /// <summary>The child process: runs the body named by its metadata token.</summary>
    public static int Main(string[] args)
    {
        if (args.Length != 2 || args[0] != "--isolated") return 2;
        MethodBase m = typeof(Isolated).Module.ResolveMethod(int.Parse(args[1]));
        try
        {
            object target = m.IsStatic ? null : Activator.CreateInstance(m.DeclaringType, true);
            m.Invoke(target, null);
            return 0;
        }
        catch (TargetInvocationException e)
        {
            Console.WriteLine(e.InnerException);
            return 1;
        }
    }
}
