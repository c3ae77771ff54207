/*
 * Shows a centered box that reports whether an order was sent, and asks the parent to close it
 * when clicked. OnInitialized picks the message once, from Result and the "OrderNumber" entry in
 * local storage, so later changes to either do not alter the text. A click anywhere inside the box
 * reaches CloseOrderStatusToast, which invokes OnClose. The button has no handler of its own, so
 * its clicks land there too.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Blazored.LocalStorage;
using Blazored.SessionStorage;

namespace TordeLix.Shared
{
    public class OrderStatusToast : LayoutComponentBase
    {
        [Parameter]
        public EventCallback OnClose { get; set; }
        private string Message { get; set; }

        [Inject]
        ISyncLocalStorageService localStorage { get; set; }

        [Parameter]
        public bool? Result { get; set; } = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "position:fixed; top: 50%; left: 50%; transform: translate(-50%, -50%); background-color: #FFFFFF; display: flex; flex-direction: column; justify-content: center; align-items: center; border: 2px solid black; padding: 5px;");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseOrderStatusToast));
            builder.AddMarkupContent(3, "<p class=\"m-0 my-1 fw-bold text-center w-100\">Estado del pedido</p>\r\n    ");
            builder.OpenElement(4, "p");
            builder.AddAttribute(5, "class", "m-0 my-1 text-center small w-100");
            builder.AddContent(6, Message);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n    ");
            builder.AddMarkupContent(8, "<button class=\"btn btn-success my-1\">¡Entendido!</button>");
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            if (Result.HasValue)
            {
                // When Result is true and a non-empty order number is stored, that number is put
                // into the text. Otherwise the generic success message below is used.
                if (Result.Value && !string.IsNullOrEmpty(localStorage.GetItem<string>("OrderNumber")))
                {
                    Message = "Tu pedido con el número " + localStorage.GetItem<string>("OrderNumber") + " ha sido enviado con éxito y se está preparando. ¡Gracias!";
                }
                else if (Result.Value)
                {
                    Message = "Tu pedido ha sido enviado con éxito. ¡Gracias!";
                }
                else
                {
                    Message = "Lo sentimos, no pudimos procesar tu pedido en este momento. Por favor, inténtalo de nuevo más tarde.";
                }
            }
            else
            {
                Message = "Lo sentimos, no pudimos procesar tu pedido en este momento.Por favor, inténtalo de nuevo más tarde.";
            }
        }

        /// <summary>
        /// Returns void, so the click callback finishes without waiting for OnClose to complete.
        /// </summary>
        private async void CloseOrderStatusToast()
        {
            await this.CloseComponent();
        }

        private async Task CloseComponent()
        {
            // If the parent bound nothing to OnClose, this completes without doing anything.
            await this.OnClose.InvokeAsync();
        }
    }
}
