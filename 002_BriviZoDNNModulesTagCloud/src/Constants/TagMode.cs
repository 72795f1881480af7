/*
 * Enumerates the tag sources, each pinned to an explicit integer value.
 */
namespace BriviZo.DNN.Modules.TagCloud.Constants
{
    public enum TagMode
    {
        NewsArticles = 0,
        SimpleGallery = 1,
        DnnBlog = 2,
        ActiveForums = 3
    }
}
