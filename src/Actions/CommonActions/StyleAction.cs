/*
 * Turns a style stored as JSON (ItemStyle, aliased here as StyleDto) into a StyleDetailDto holding
 * color, border color, and the shape and image loaded by id. The two-style overload lays a
 * word-level style over a meta-item style, field by field, with the word style winning. Shapes and
 * images are looked up in lists the caller passes in, or otherwise read one at a time from the
 * tenant repositories. The constructor builds those repositories from TenantDbContext. With a null
 * context they stay null, and any lookup that reaches them fails inside a catch that logs the
 * error and returns an empty DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TestSyncLibrary.Common;
using TestSyncLibrary.Common.Dto;
using TestSyncLibrary.Common.Enums;
using TestSyncLibrary.DapperExtensions.Interfaces;
using TestSyncLibrary.Repository;
using Image = TestSyncLibrary.Repository.Models.Image;
using Shape = TestSyncLibrary.Repository.Models.Shape;
using ShapeWord = TestSyncLibrary.Repository.Models.ShapeWord;
using StyleDto = TestSyncLibrary.Actions.DiagramActions.ItemStyle;

namespace TestSyncLibrary.Actions.CommonActions
{
    public class StyleAction : Common.AbstractAction
    {
        /// <summary>
        /// Set only by InitializeRepositories in the constructor.
        /// </summary>
        private ShapeRepository _shapeRepository;
        private ShapeWordRepository _shapeWordRepository;
        private ImageRepository _imageRepository;

        public StyleAction(IGenericDatabase TenantDbContext, MongoDatabase MongoDatabase)
                        : base(TenantDbContext, MongoDatabase)
        {
            InitializeRepositories();
        }

        /// <summary>
        /// Null or empty style gives empty colors and zero ids. Only positive ShapeId and ImageId
        /// values are kept; any other value becomes 0 and yields an empty ShapeDto or ImageDto. Any
        /// exception, such as malformed JSON, is logged and a bare StyleDetailDto is returned, not
        /// the prefilled defaults.
        /// </summary>
        public StyleDetailDto GetStyleDetails(string style)
        {
            try
            {
                StyleDetailDto result = new StyleDetailDto()
                {
                    Color = string.Empty,
                    BorderColor = string.Empty,
                    Image = new ImageDto(),
                    Shape = new ShapeDto(),
                    ImageId = 0,
                    ShapeId = 0,
                };

                if (!string.IsNullOrEmpty(style))
                {
                    // The JSON literal null gives a null style, which leaves the defaults in
                    // place.
                    StyleDto metaItemWordStyle = GetDtoObject<StyleDto>(style);
                    if (metaItemWordStyle != null)
                    {
                        result.Color = metaItemWordStyle != null && !string.IsNullOrEmpty(metaItemWordStyle.Color) ? metaItemWordStyle.Color : string.Empty;
                        result.BorderColor = metaItemWordStyle != null && !string.IsNullOrEmpty(metaItemWordStyle.BorderColor) ? metaItemWordStyle.BorderColor : string.Empty;
                        result.ShapeId = metaItemWordStyle != null && metaItemWordStyle.ShapeId != null && metaItemWordStyle.ShapeId.Value > 0 ? metaItemWordStyle.ShapeId : 0;
                        result.Shape = GetShapeDetails(result.ShapeId);
                        result.ImageId = metaItemWordStyle != null && metaItemWordStyle.ImageId != null && metaItemWordStyle.ImageId.Value > 0 ? metaItemWordStyle.ImageId : 0;
                        result.Image = GetImageDetails(result.ImageId);
                    }
                }

                return result;

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new StyleDetailDto();
            }
        }

        /// <summary>
        /// Example: word style {"Color":"red"} over meta style {"Color":"blue","ShapeId":3} gives
        /// Color red and ShapeId 3. A word ShapeId or ImageId counts only when positive, while a
        /// non-null meta id is taken as it is; GetShapeDetails and GetImageDetails then ignore
        /// values that are not positive. When lists are passed, lookups use only those lists, and
        /// an id missing from a list gives an empty DTO.
        /// </summary>
        public StyleDetailDto GetStyleDetails(string style, string metaItemStyle, bool excludeImageAndShape = false, List<Image> allImages = null, List<Shape> allShapes = null)
        {
            try
            {
                StyleDetailDto result = new StyleDetailDto()
                {
                    Color = string.Empty,
                    BorderColor = string.Empty,
                    Image = new ImageDto(),
                    Shape = new ShapeDto(),
                    ImageId = 0,
                    ShapeId = 0,
                };
                StyleDto wordStyle = null;
                if (!string.IsNullOrEmpty(style))
                {
                    wordStyle = GetDtoObject<StyleDto>(style);
                }

                StyleDto metaItemStyleDto = null;
                // excludeImageAndShape skips the meta style entirely, so color and border color
                // then come only from the word style, and both ids are forced to 0.
                if (!string.IsNullOrEmpty(metaItemStyle) && !excludeImageAndShape)
                {
                    metaItemStyleDto = GetDtoObject<StyleDto>(metaItemStyle);
                }

                result.Color = wordStyle != null && !string.IsNullOrEmpty(wordStyle.Color) ? wordStyle.Color : (metaItemStyleDto != null && !string.IsNullOrEmpty(metaItemStyleDto.Color) ? metaItemStyleDto.Color : string.Empty);
                result.BorderColor = wordStyle != null && !string.IsNullOrEmpty(wordStyle.BorderColor) ? wordStyle.BorderColor : (metaItemStyleDto != null && !string.IsNullOrEmpty(metaItemStyleDto.BorderColor) ? metaItemStyleDto.BorderColor : string.Empty);
                result.ShapeId = excludeImageAndShape == false ? (wordStyle != null && wordStyle.ShapeId != null && wordStyle.ShapeId.Value > 0 ? wordStyle.ShapeId : (metaItemStyleDto != null && metaItemStyleDto.ShapeId != null ? metaItemStyleDto.ShapeId : 0)) : 0;
                result.Shape = GetShapeDetails(result.ShapeId, allShapes);
                result.ImageId = excludeImageAndShape == false ? (wordStyle != null && wordStyle.ImageId != null && wordStyle.ImageId.Value > 0 ? wordStyle.ImageId : (metaItemStyleDto != null && metaItemStyleDto.ImageId != null ? metaItemStyleDto.ImageId : 0)) : 0;
                result.Image = GetImageDetails(result.ImageId, allImages);
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new StyleDetailDto();
            }
        }

        /// <summary>
        /// Returns an empty ShapeDto for a null, zero or negative id, or for a shape that is not
        /// found. Status accepts either a JSON array or a single object.
        /// </summary>
        private ShapeDto GetShapeDetails(int? shapeId, List<Shape> allShapes = null)
        {
            try
            {
                ShapeDto shapeResult = new ShapeDto();
                if (shapeId != null && shapeId > 0)
                {
                    Shape repoObject = null;
                    if (allShapes != null)
                        repoObject = allShapes.FirstOrDefault(obj => obj.Id == shapeId.Value);
                    else
                        repoObject = _shapeRepository.GetById(shapeId.Value);
                    if (repoObject != null)
                    {
                        shapeResult = new ShapeDto()
                        {
                            Id = repoObject.Id,
                            Geometry = repoObject.Geometry,
                            Properties = repoObject.Properties,
                            ParentId = repoObject.ParentId,
                            Status = GetDtoListObject<StatusDto>(repoObject.Status)
                        };

                    }
                }
                return shapeResult;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new ShapeDto();
            }
        }

        /// <summary>
        /// Unlike GetShapeDetails this has no try/catch of its own, so a failure here reaches the
        /// caller's catch and empties the whole StyleDetailDto.
        /// </summary>
        private ImageDto GetImageDetails(int? imageId, List<Image> allImages = null)
        {
            ImageDto imageresult = new ImageDto();
            if (imageId != null && imageId > 0)
            {
                Image repoObject = null;
                if (allImages != null)
                    repoObject = allImages.FirstOrDefault(obj => obj.Id == imageId.Value);
                else
                    repoObject = _imageRepository.GetById(imageId.Value);
                if (repoObject != null)
                {
                    imageresult = new ImageDto()
                    {
                        Id = repoObject.Id,
                        Name = repoObject.Name,
                        Url = repoObject.URL,
                        Status = GetDtoListObject<StatusDto>(repoObject.Status)
                    };
                }
            }
            return imageresult;
        }

        /// <summary>
        /// Loads every shape word and filters in memory by ShapeId, returning null if anything
        /// throws.
        /// </summary>
        private IList<ShapeWordDto> GetShapeWords(int shapeId)
        {
            try
            {
                IList<ShapeWord> repoShapeWords = _shapeWordRepository.GetAll().Where(obj => obj.ShapeId.Equals(shapeId)).ToList();
                return MapShapeWords(repoShapeWords);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns null rather than a partial list on failure. Because MapShapeWord returns null
        /// for an item that fails, the list can contain null entries.
        /// </summary>
        private IList<ShapeWordDto> MapShapeWords(IList<ShapeWord> repoShapeWords)
        {
            try
            {
                IList<ShapeWordDto> result = new List<ShapeWordDto>();
                foreach (ShapeWord item in repoShapeWords)
                {
                    result.Add(MapShapeWord(item));
                }
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
        /// <summary>
        /// The numeric WordPurpose is cast to the enum and rendered by name; a number not defined
        /// in the enum renders as its digits.
        /// </summary>
        private ShapeWordDto MapShapeWord(ShapeWord repoShapeWord)
        {
            try
            {
                return new ShapeWordDto
                {
                    Id = repoShapeWord.Id,
                    ShapeId = repoShapeWord.Id,
                    WordId = repoShapeWord.WordId,
                    WordPurpose = ((WordPurpose)repoShapeWord.WordPurpose).ToString(),
                    Status = GetDtoListObject<StatusDto>(repoShapeWord.Status)
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns false and leaves all three repositories null when there is no tenant context.
        /// </summary>
        private bool InitializeRepositories()
        {
            if (TenantDbContext == null) { return false; }

            _shapeRepository = new ShapeRepository(TenantDbContext);
            _shapeWordRepository = new ShapeWordRepository(TenantDbContext);
            _imageRepository = new ImageRepository(TenantDbContext);
            return true;
        }

    }
}
