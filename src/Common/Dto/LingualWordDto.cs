/*
 * Plain name and value text pair for a word.
 */
namespace TestSyncLibrary.Common.Dto;

public class LingualWordDto
{
    public string Name { get; set; }
    public string Value { get; set; }
}
