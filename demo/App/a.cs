/*
 * Declares an empty class A in the App namespace.
 */
namespace App
{
    public class A
    {
    }
}
