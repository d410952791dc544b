/*
 * Declares an empty class B in the App namespace.
 */
namespace App
{
    public class B
    {
    }
}
