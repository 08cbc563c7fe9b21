/*
 * Has no fields, so only its type carries the message.
 */
namespace MVC.EntityProperty.Object3D.Properties.Operator
{
    public struct DelPreviewMsg
    {
    }
}
