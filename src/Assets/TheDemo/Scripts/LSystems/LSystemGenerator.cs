/*
 * Rewrites a string by L-system rules: Generate starts from the axiom and calls Iterate once per
 * iteration. Each pass replaces every character that has a rule with that rule's text and copies
 * the rest, reading only the previous string.
 */
using System.Linq;
using System.Text;

namespace Assets.TheDemo.Scripts.LSystems
{
    public class LSystemGenerator
    {
        public string Generate(LSystemConfiguration configuration)
        {
            var current = configuration.Axiom;
            for (int i = 0; i < configuration.Iterations; i++)
            {
                current = Iterate(current, configuration);
            }

            return current;
        }

        public string Iterate(string current, LSystemConfiguration configuration)
        {
            var sb = new StringBuilder();
            foreach (char command in current)
            {
                // When several rules share a variable, First takes the earliest in the list.
                // Example: axiom X with rule X to F[+X] gives F[+X] after one pass and F[+F[+X]]
                // after two.
                if (configuration.Rules.Any(rule => rule.Variable == command))
                {
                    sb.Append(configuration.Rules.First(rule => rule.Variable == command).Rule);
                }
                else
                {
                    sb.Append(command);
                }
            }

            return sb.ToString();
        }
    }
}
