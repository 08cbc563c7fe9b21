/*
 * Links a properties panel to the selected 3D object and pushes that object's data to the server.
 * SetEntityContext initialises the view and looks up the matching scene object; view edits then
 * copy the context onto that object and raise OnChanged. Dispatcher messages subscribed in the
 * constructor handle previews (make, delete, upload) and the default-properties upload, which also
 * posts category and icon data and optionally the preview. Upload handlers read
 * _currentObjectContext and OnMakePreview reads the scene object, so SetEntityContext must have
 * run with an entity that has a scene object.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using MVC.EntityProperty.Object3D.Properties;
using MVC.EntityProperty.Object3D.Properties.Operator;
using MVC.Login;
using Nenuacho.SimpleMessenger.Scripts;
using ObjectsBrowser.Scripts;
using ObjectsBrowser.Scripts.DTO;
using ObjectsBrowser.Scripts.Infrastructure;
using Preview;
using UnityEngine;
using UnityEngine.Networking;
using Task = System.Threading.Tasks.Task;

namespace MVC.EntityProperty
{
    public class Objcet3DPropController : IPropertySource
    {
        private ObjectContext _currentObjectContext;
        private PropertiesView _view;
        private readonly SceneEntitiesController _entitiesController;
        private ArcGisObjectMovement _currentObjectOnScene;
        /// <summary>
        /// Raised after each property edit, with the current context, once the scene object has
        /// been updated.
        /// </summary>
        public event Action<IEntityContext> OnChanged;

        /// <summary>
        /// Used together with the table id and the context type to find the scene object, so it
        /// must be set before SetEntityContext.
        /// </summary>
        public int EventId { get; set; }

        /// <summary>
        /// Encoded preview frames from the last MakePreviewMsg; null until a preview is made and
        /// again after DelPreviewMsg.
        /// </summary>
        private List<byte[]> _currentPreview;

        public Objcet3DPropController(PropertiesView view)
        {
            _view = view;
            _view.PropertyChanged += OnPropertyChanged;
            _entitiesController = UnityEngine.Object.FindAnyObjectByType<SceneEntitiesController>();
            
            Dispatcher.Default.Sub<UploadDefaultPropertiesMsg>(OnUploadDefaultProperties);
            Dispatcher.Default.Sub<MakePreviewMsg>(OnMakePreview);
            Dispatcher.Default.Sub<UploadPreviewMsg>(UpdatePreview);
            Dispatcher.Default.Sub<DelPreviewMsg>(OnDelPreview);
        }

        private void OnDelPreview(DelPreviewMsg obj)
        {
            _currentPreview = null;
        }

        /// <summary>
        /// Being async void, the result lands in _currentPreview only when rendering finishes, so
        /// an UploadPreviewMsg arriving earlier sees the previous value or null. RotateCamera
        /// chooses between orbiting the camera and turning the object itself by RotateAngle.
        /// </summary>
        private async void OnMakePreview(MakePreviewMsg obj)
        {
            if (obj.RotateCamera)
            {
                _currentPreview = await PreviewMaker.Instance.MakePreviewRotateCamera(_currentObjectOnScene.gameObject, obj.FrameCount, obj.Clockwise);
            }
            else
            {
                _currentPreview = await PreviewMaker.Instance.MakePreviewRotateObject(_currentObjectOnScene, obj.FrameCount, obj.RotateAngle, obj.Clockwise);
            }
        }

        private void UpdatePreview(UploadPreviewMsg msg)
        {
            // Without rendered frames nothing is sent; the handler only logs a warning.
            if (_currentPreview == null || _currentPreview.Count == 0)
            {
                Debug.LogWarning("_preview is empty");
                return;
            }

            var client = HttpClientsHolder.Instance.ServerClient;  

            var images = new List<byte[]>();
            var screen = WebpConverter.CaptureScreenshotAsWebP(Camera.main, 40);
            
            images.Add(screen);

            // The server item is identified by the table's PrefabId, not by Table.Id.
            var jsonContent = Newtonsoft.Json.JsonConvert.SerializeObject(new ImagesDTO {Images = _currentPreview, ItemId = _currentObjectContext.Table.PrefabId});
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

            // Отправка POST запроса
            var response = Task.Run(() => client.PostAsync("/api/updateItemImages", content)).Result;


            // Проверка результата
            if (response.IsSuccessStatusCode)
            {
                Debug.Log("Изображение успешно отправлено на сервер");
            }
            else
            {
                Debug.LogError($"Ошибка отправки: {response.StatusCode}");
            }
        }

        /// <summary>
        /// Sends two requests in order: the category, search pattern, sort, size and alias update,
        /// then the icon update only if the first succeeded. A null alias is sent as an empty
        /// string. operatorSize uses the invariant culture, so 1.5 goes out as "1.5" rather than
        /// "1,5". id, catId, searchPattern and icon must not be null, because Uri.EscapeDataString
        /// throws ArgumentNullException on null.
        /// </summary>
        private async Task UpdateOperatorProps(string id, string catId, string searchPattern, int sort,
            float operatorSize, string alias, string icon)
        {
            var client = HttpClientsHolder.Instance.ServerClient;
            var url = $"/api/updateCategoryAndPattern?id={Uri.EscapeDataString(id)}&categoryId={Uri.EscapeDataString(catId)}&searchPattern={Uri.EscapeDataString(searchPattern)}&sort={sort}&operatorSize={operatorSize.ToString(System.Globalization.CultureInfo.InvariantCulture)}&alias={Uri.EscapeDataString(alias ?? string.Empty)}";
            
            HttpResponseMessage response = await client.PostAsync(url, null);
            string responseBody = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                url = $"api/updateItemIcon?id={Uri.EscapeDataString(id)}&icon={Uri.EscapeDataString(icon)}"; 
                response = await client.PostAsync(url, null);
                if (response.IsSuccessStatusCode)
                {
                    Console.WriteLine("Update successful");
                }



            }
            else
            {
                Console.WriteLine($"Error: {response.StatusCode}, Body: {responseBody}");
            }
        }

        /// <summary>
        /// Default properties are posted first, then the operator properties are awaited, and only
        /// after that is the preview uploaded if the message asks for it. A failed first request is
        /// logged but does not stop the later steps.
        /// </summary>
        private async void OnUploadDefaultProperties(UploadDefaultPropertiesMsg obj)
        {
            // The DTO is built from the current table's PrefabId and its PropertyObjectTable.
            var dto = DefaultPropertiesDTO.FromPropertyObjectTable(_currentObjectContext.Table.PrefabId, _currentObjectContext.PropertyObjectTable);
            var client = HttpClientsHolder.Instance.ServerClient;

            var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(dto), Encoding.UTF8, "application/json");
            var response = Task.Run(() => client.PostAsync("/api/updateDefaultProperties", content)).Result;
            var result = response.Content.ReadAsStringAsync().Result;

            if (response.IsSuccessStatusCode)
            {
                Debug.Log("updateDefaultProperties OK");
            }
            else
            {
                Debug.LogError($"Ошибка OnUploadDefaultProperties: {response.StatusCode}\n{result}");
            }
            
            // вызов загрузки оператора. И его превью
            
            await UpdateOperatorProps(_currentObjectContext.Table.PrefabId, obj.CategoryId, obj.SearchPattern, obj.SortOrder,
                obj.OperatorSize, obj.Alias, obj.Icon);

            

            if (obj.UploadPreview)
            {
                // UpdatePreview never reads its message argument, so default is passed.
                UpdatePreview(default);
            }
        }

        /// <summary>
        /// The scene object is refreshed before OnChanged fires, so listeners see the updated
        /// object.
        /// </summary>
        private void OnPropertyChanged()
        {
            // Бизнес-логика
            UpdateSceneObjectProperties();
            OnChanged?.Invoke(_currentObjectContext);
        }

        public void SetEntityContext(IEntityContext context)
        {
            // A hard cast: any other IEntityContext type throws InvalidCastException here.
            _currentObjectContext = (ObjectContext)context;
            _view.Init(_currentObjectContext);
            
            // The lookup key is the event id, the table id and the runtime type of the context.
            GameObject currentObjectOnScene = _entitiesController.GetObjectById(EventId, _currentObjectContext.Table.Id, context.GetType());

            if (currentObjectOnScene == null)
            {
                // Edits of an entity without a map object touch no other entity's object.
                _currentObjectOnScene = null;
                return;
            }

            // If the object has no ArcGisObjectMovement this is null, and
            // UpdateSceneObjectProperties then does nothing.
            _currentObjectOnScene = currentObjectOnScene.GetComponent<ArcGisObjectMovement>();

            // Pushes the newly selected context onto the scene object right away, before any edit
            // is made.
            UpdateSceneObjectProperties();
        }

        private void UpdateSceneObjectProperties()
        {
            if (_currentObjectOnScene != null)
                _currentObjectOnScene.UpdateFrom(_currentObjectContext);
        }

        /// <summary>
        /// Name edits take the same path as any other property change.
        /// </summary>
        public void OnNameChanged()
        {
            OnPropertyChanged();
        }
    }
}
