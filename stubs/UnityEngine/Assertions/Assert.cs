// Stand-in for UnityEngine.Assertions (imported by the game, no member used): Assert.IsTrue logs a failed assertion, as Unity does by default.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition) Debug.Log("Assertion failed. " + (message ?? "Value was False"));
        }
    }
}
