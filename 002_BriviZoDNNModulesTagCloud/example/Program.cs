// A caller's view of the TagCloud types: a stored TagMode number, a stored RenderMode number
// and a referrer, given as arguments, printed by name.
// Run: dotnet run --project 002_BriviZoDNNModulesTagCloud/example -- 2 2 http://example.org/
using System;
using BriviZo.DNN.Modules.TagCloud;
using BriviZo.DNN.Modules.TagCloud.Constants;
using BriviZo.DNN.Modules.TagCloud.Objects;

TagMode tagMode = (TagMode)int.Parse(args[0]);
RenderMode renderMode = (RenderMode)int.Parse(args[1]);
ReferrerItems referrer = new ReferrerItems { Referrer = args[2] };
Console.WriteLine(tagMode + " " + renderMode + " " + referrer.Referrer);
