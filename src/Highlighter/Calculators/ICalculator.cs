/*
 * Contract with a calculation step and a conditional-format step.
 */
namespace BellaTro.Ribbon.Highlighter.Calculators
{
    interface ICalculator
    {
        void Calculate();
        void AddConditionalFormats();
    }
}
