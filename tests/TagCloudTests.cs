using System;
using BriviZo.DNN.Modules.TagCloud;
using BriviZo.DNN.Modules.TagCloud.Constants;
using Xunit;

public class TagCloudTests
{
    // stored numbers map to the names the doc comments promise (TagMode's explicit values,
    // RenderMode's declaration order).
    [Fact]
    public void StoredNumbersKeepTheirNames()
    {
        Assert.Equal(new[] { TagMode.NewsArticles, TagMode.SimpleGallery, TagMode.DnnBlog, TagMode.ActiveForums },
            new[] { (TagMode)0, (TagMode)1, (TagMode)2, (TagMode)3 });
        Assert.Equal(new[] { RenderMode.Flash, RenderMode.BasicHTML, RenderMode.HTML5 },
            (RenderMode[])Enum.GetValues(typeof(RenderMode)));
        Assert.Equal(new[] { 0, 1, 2 }, Array.ConvertAll((RenderMode[])Enum.GetValues(typeof(RenderMode)), m => (int)m));
    }
}
