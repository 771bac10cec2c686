/*
 * Maps each ResourceType value to its Bulgarian display label: labour, materials, mechanisation or
 * other.
 */
using PECore;

namespace PECore
{
    public static class ResourceTypeToDescriptionHelper
    {
        public static string ToDescription(this ResourceType resourceType)
        {
            switch (resourceType)
            {
                case ResourceType.Work:
                    {
                        return "Труд";
                    }

                case ResourceType.Material:
                    {
                        return "Материали";
                    }

                case ResourceType.Mechanization:
                    {
                        return "Механизация";
                    }

                case ResourceType.Other:
                    {
                        return "Други";
                    }

                // Any other value, including an undefined cast integer, gives an empty label
                // rather than an exception.
                default:
                    {
                        return string.Empty;
                    }
            }
        }
    }
}
