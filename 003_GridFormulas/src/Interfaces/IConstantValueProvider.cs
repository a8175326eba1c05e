/*
 * Resolves named constants, such as _width and _height, to numbers.
 */
namespace GridFormulas.Interfaces
{
    public interface IConstantValueProvider
    {
        double GetConstantValue(string cname);
    }
}
