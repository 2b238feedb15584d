/*
 * Carries a product identifier as a string in the client model.
 */
namespace FocusBox.Store.DordaliaClient
{
    public class ProductDto
    {
        public string ProductId { get; set; }
    }
}
