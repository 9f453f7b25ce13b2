// Stand-in for the outside library AbCommons. The application only imports the namespace
// (`using AbCommons;`) and calls nothing in it; this empty class makes the namespace exist.
namespace AbCommons
{
    public static class AbCommons
    {
    }
}
