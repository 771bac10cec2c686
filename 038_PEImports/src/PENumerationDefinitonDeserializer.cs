/*
 * Builds a NumerationModel from the first line of the numeration section. That line is split on
 * '^'. Segments containing '%' become numbered codes, and any other segment becomes the prefix.
 */
using PECore;
using PEImports;
using PEModel;
using System;
using System.Collections.Generic;
using static PECore.ParsingHelper;

namespace PEImports
{
    static class PENumerationDefinitonDeserializer
    {
        public static NumerationModel DeserializeNumerationDefiniton(List<string> numerationPart)
        {
            NumerationModel numerationModel = NumerationFactory.CreateNumerationModel();
            // The factory model's codes and suffix are cleared, so only codes read from the line
            // remain.
            numerationModel.Codes.Clear();
            numerationModel.Sufix = String.Empty;

            // Only the first line is read, and it must contain '^'. For example, "A^1%x^2%y" gives
            // prefix "A" and the codes (1, "x") and (2, "y").
            if (numerationPart != null && numerationPart.Count >= 1 && numerationPart[0].Contains("^"))
            {
                foreach (string numerationDefinition in numerationPart[0].Split('^'))
                {
                    if (numerationDefinition.Contains("%"))
                    {
                        string[] numDef = numerationDefinition.Split('%');

                        // The number comes from the text before the first '%', and the label from
                        // the text between the first and second '%'. The method name is passed to
                        // SafeIntParse.
                        CodeModel cm = NumerationFactory.CreateNumberCode(ParsingHelper.SafeIntParse(numDef[0], nameof(DeserializeNumerationDefiniton)), numDef[1]);

                        numerationModel.Codes.Add(cm);
                    }
                    else
                    {
                        // When several segments have no '%', the last one becomes the prefix.
                        numerationModel.Prefix = numerationDefinition;
                    }
                }
            }
            else
            {
                // Unlike the main path, this returns a fresh factory model without clearing its
                // codes or suffix.
                return NumerationFactory.CreateNumerationModel();
            }

            return numerationModel;
        }
    }
}
