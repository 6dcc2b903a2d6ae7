/*
 * Calls a public parameterless method by name through reflection and returns its result, which is
 * null for void methods.
 */
namespace telneno
{
    public class Reflexion
    {
        public static object ReflexionCallMethod(object oTest, string sName)
        {
            return oTest.GetType().GetMethod(sName).Invoke(oTest, null);
        }

        public static object ReflexionCallMethod(object oTest, System.Type oTestType, string sName)
        {
            return oTestType.GetMethod(sName).Invoke(oTest, null);
        }
    }
}
