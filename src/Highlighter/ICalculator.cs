/*
 * Contract for adding conditional formats and running a calculation.
 */
namespace BellaTro.Ribbon.Highlighter
{
    interface ICalculator
    {
        void AddConditionalFormats();

        void Calculate();
    }
}
