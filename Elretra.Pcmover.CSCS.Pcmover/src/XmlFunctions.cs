namespace Elretra.Pcmover.CSCS.Pcmover
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Xml;
    using SplitAndMerge;

    /// <summary>
    /// ToXml(value): the data contract XML of a value, as the script clients read the values of
    /// their calls.
    /// </summary>
    internal class ToXmlFunction : ParserFunction
    {
        protected override Variable Evaluate(ParsingScript script)
        {
            var args = script.GetFunctionArgs('(', ')');
            Utils.CheckArgs(args.Count, 1, "ToXml");
            var value = args[0].ToType(typeof(object));
            if (value == null)
            {
                return new Variable(string.Empty);
            }

            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
            {
                new DataContractSerializer(value.GetType()).WriteObject(writer, value);
            }

            return new Variable(text.ToString());
        }
    }

    /// <summary>
    /// FromXml(xml, typeName): the value that the XML describes, as the script clients send the
    /// arguments of their calls.
    /// </summary>
    internal class FromXmlFunction : ParserFunction
    {
        protected override Variable Evaluate(ParsingScript script)
        {
            var args = script.GetFunctionArgs('(', ')');
            Utils.CheckArgs(args.Count, 2, "FromXml");
            var type = Type.GetType(Utils.GetSafeString(args, 1), true);
            using (var reader = XmlReader.Create(new StringReader(Utils.GetSafeString(args, 0))))
            {
                return new Variable(new DataContractSerializer(type).ReadObject(reader));
            }
        }
    }
}
