/*
 * An immutable label and content pair stored in a node's Data.
 */
namespace JalveTec.RxComponents.C2024._02
{
    public record DataPair(string Label, string Content);
} 
