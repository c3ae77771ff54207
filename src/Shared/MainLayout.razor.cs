/*
 * Layout that places the routed page content (Body) inside a single main element with class page,
 * role main and a full-height column style.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TordeLix.Shared;

public class MainLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "main");
        builder.AddAttribute(1, "class", "page");
        builder.AddAttribute(2, "role", "main");
        builder.AddAttribute(3, "style", "height: 100%; flex-direction:column;");
        builder.AddAttribute(4, "b-x09fp3s6ql");
        builder.AddContent(5, Body);
        builder.CloseElement();
    }
}
