/*
 * Carries an image's optional Id, name, URL and status list.
 */
namespace TestSyncLibrary.Common.Dto;

public class ImageDto
{
      public int? Id {get;set;}
      public string Name {get;set;}
      public string Url {get;set;}
      public IList<StatusDto> Status {get;set;}
}
