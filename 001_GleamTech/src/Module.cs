/// <summary>
/// Declares one private static method, RunExistingInitializers, whose body is empty.
/// </summary>
internal class Module
{
    static void RunExistingInitializers () 
    {
        
    }
}
