/*
 * Runs either as a server that prints every builder call it receives or as a client that sends one
 * fixed series of builder calls, as chosen by the first argument. The server registers a
 * Configuration whose OpenBuilder hands out one shared PrintingBuilder, so each remote call ends
 * up as a console line. The client connects to this machine or to a named host and opens a
 * builder. It then creates two attributes, marks one symbol unavailable, adds one contradiction
 * holding all three predicate kinds, commits and disconnects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ixvera.IFace.Chconfigi.Example
{
    /// <summary>
    /// The caller's builder on the server side: prints each call it receives.
    /// </summary>
    class PrintingBuilder : IBuilder
    {
        public void CreateNumericAttribute(string name, Range values)
        {
            Console.WriteLine("CreateNumericAttribute " + name + " " + Show(values));
        }

        public void CreateSymbolicAttribute(string name, List<string> values)
        {
            Console.WriteLine("CreateSymbolicAttribute " + name + " " + string.Join(",", values));
        }

        public void SetSymbolAvailability(string name, List<string> values, bool availability)
        {
            Console.WriteLine("SetSymbolAvailability " + name + " " + string.Join(",", values) + " " + availability);
        }

        /// <summary>
        /// Prints one header line for the contradiction, then one indented line per predicate in
        /// list order.
        /// </summary>
        public void AddContradiction(List<Predicate> predicates, ContradictionType type, string label, string description)
        {
            Console.WriteLine("AddContradiction " + type + " '" + label + "' '" + description + "'");
            foreach (var predicate in predicates)
                Console.WriteLine("  " + Show(predicate));
        }

        public void Commit()
        {
            Console.WriteLine("Commit");
        }

        static string Show(Range range)
        {
            return range.LowerBound + ".." + range.UpperBound;
        }

        /// <summary>
        /// The subclasses are tested first, and any other predicate prints by its name alone; for
        /// the client's first predicate this gives "numeric width 1..3".
        /// </summary>
        static string Show(Predicate predicate)
        {
            if (predicate is NumericPredicate numeric)
                return "numeric " + numeric.Name + " " + string.Join(",", numeric.IncludedValues.Select(Show));
            if (predicate is SymbolicPredicate symbolic)
                return "symbolic " + symbolic.Name + " " + string.Join(",", symbolic.IncludedValues);
            return "plain " + predicate.Name;
        }
    }

    class Configuration : IContradictionConfiguration
    {
        /// <summary>
        /// Every OpenBuilder call returns this one instance, so calls from any client land on the
        /// same printer.
        /// </summary>
        readonly PrintingBuilder mBuilder = new PrintingBuilder();

        public IBuilder OpenBuilder()
        {
            return mBuilder;
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            // With no arguments the command is "", which matches neither command and ends with the
            // usage message and exit code 2.
            var command = args.Length > 0 ? args[0] : "";
            if (command == "serve")
                Serve();
            else if (command == "client")
                Client(args.Length > 1 ? args[1] : null);
            else
            {
                Console.Error.WriteLine("usage: serve | client [host]");
                return 2;
            }
            return 0;
        }

        static void Serve()
        {
            ContradictionConfigurationConnector.RegisterServer(new Configuration());
            // Lets Ctrl+C unregister the server too; the handler does not set e.Cancel, so the
            // process still ends afterwards.
            Console.CancelKeyPress += (sender, e) => ContradictionConfigurationConnector.UnregisterServer();
            Console.WriteLine("Serving CHCONFIGI; press Enter (or Ctrl+C) to stop.");
            // Without a console to read, run until Ctrl+C.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            // Reached only once a line is read; a null read sleeps above and never gets here.
            ContradictionConfigurationConnector.UnregisterServer();
        }

        static void Client(string host)
        {
            var configuration = host == null ? ContradictionConfigurationConnector.Connect() : ContradictionConfigurationConnector.Connect(host);
            var builder = configuration.OpenBuilder();
            builder.CreateNumericAttribute("width", new Range { LowerBound = 1, UpperBound = 10 });
            builder.CreateSymbolicAttribute("colour", new List<string> { "red", "green", "blue" });
            // The availability call names "green", one of the symbols created just before for
            // "colour".
            builder.SetSymbolAvailability("colour", new List<string> { "green" }, false);
            var predicates = new List<Predicate>
            {
                new NumericPredicate { Name = "width", IncludedValues = new List<Range> { new Range { LowerBound = 1, UpperBound = 3 } } },
                new SymbolicPredicate { Name = "colour", IncludedValues = new List<string> { "red" } },
                new Predicate { Name = "express" },
            };
            // The predicates travel as one list of the base type; on the serving side, Show tells
            // the kinds apart again.
            builder.AddContradiction(predicates, ContradictionType.NotSupported, "narrow-red", "Narrow red parts have no express delivery");
            builder.Commit();
            ContradictionConfigurationConnector.Disconnect(configuration);
        }
    }
}
