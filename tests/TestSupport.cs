using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The game keeps static state (singletons, save paths), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSupport
{
    /// <summary>
    /// As a restart of the game: drops every object, sets the game's static fields back to their initial
    /// values, and points GAME_DATA_DIR at a new empty folder.
    /// </summary>
    public static string NewDataDir()
    {
        StandInPlayerLoop.Reset();
        foreach (Type t in typeof(RootScript).Assembly.GetTypes())
        {
            if (t.IsGenericTypeDefinition) continue;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
            if (t.TypeInitializer != null) RunInitializer(t.TypeInitializer);
        }
        string dir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        return dir;
    }

    public static void Steps(int n)
    {
        for (int i = 0; i < n; i++) StandInPlayerLoop.Step();
    }

    /// <summary>Presses a control for one frame, releases it and runs the frames after.</summary>
    public static void Press(string control, int after = 1)
    {
        InputAction.StandInSet(control, true);
        StandInPlayerLoop.Step();
        InputAction.StandInSet(control, false);
        Steps(after);
    }

    /// <summary>Runs a type's static field initializers again (the runtime runs a type initializer only once).</summary>
    static void RunInitializer(ConstructorInfo typeInitializer)
    {
        var method = new DynamicMethod("Restart", null, Type.EmptyTypes, typeof(TestSupport).Module, true);
        ILGenerator il = method.GetILGenerator();
        il.Emit(OpCodes.Call, typeInitializer);
        il.Emit(OpCodes.Ret);
        method.Invoke(null, null);
    }
}
