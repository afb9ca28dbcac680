/// <summary>
/// Globally-scoped singleton implementation without any Unity dependencies at all.
/// </summary>
/// <typeparam name="T">Type of this global singleton class.</typeparam>
public class StaticSingleton<T>
   where T : new()
{
   /// <summary>
   /// Built once by the static initializer; the private constructor means only T is ever
   /// instantiated, never this class.
   /// </summary>
   private static readonly T s_instance = new T();

   private StaticSingleton()
   {
   }

   /// <summary>
   /// One and only one instance of this class.
   /// </summary>
   public static T Instance
   {
      get { return s_instance; }
   }
}
