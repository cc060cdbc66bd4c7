/*
 * Minimal contract exposing only a read-only section name.
 */
namespace SOLRELIO.Configuration
{
    public interface ISection
    {
          string Name { get; }
    }
}
