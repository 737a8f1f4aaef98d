/*
 * Wraps one server item for display in a list, and derives a subtitle, a favorite flag and an icon
 * from the item's concrete type. Folder and stored-view icons are fixed files. For any other item,
 * the first read of ImageSource starts a single preview request, and when the server answers with
 * an image, a thread-pool task encodes it to PNG in baseStream. Later reads prefer an SVG text
 * file in the cache directory named by the item id, then fall back to a fresh stream over
 * baseStream, or return null while nothing has arrived.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using FFImageLoading.Svg.Forms;
using VelreBex.Model.Item;
using VelreBex.Request;
using VelreBex.Resource;
using VelreBex.Server;
using ValsaNix.Extensions;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using File = System.IO.File;
using MemoryStream = System.IO.MemoryStream;
using Task = System.Threading.Tasks.Task;

namespace ValsaNix.Models.Items
{
	public class ItemWrapper<T> : IItemWrapper, IEnableLogger, INotifyPropertyChanged where T : Base
	{
		private readonly IRemoteServer remoteServer;
		private IList<ItemType>? itemTypes;
		private MemoryStream? baseStream;
		private bool isFetched;
		private IList<MenuItem> contextActions = new List<MenuItem>();

		public ItemWrapper(IRemoteServer remoteServer, T item)
		{
			Item = item;
			this.remoteServer = remoteServer;
		}

		public ItemWrapper(IRemoteServer remoteServer, T item, IList<ItemType>? itemTypes)
			: this(remoteServer, item)
		{
			this.itemTypes = itemTypes.AddNewItem(VelreBex.Model.Item.ItemType.Group);
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		public T Item { get; private set; }

		public Base BaseItem => Item;

		public string Id => Item.ItemId;

		public ICommand? LongPressCommand { get; set; }

		public string SubTitle
		{
			get
			{
				if (Item is Group group)
				{
					// Without a type list (the first constructor), nothing matches and the count
					// is 0. With 3 matching elements the result is "3 Items"; with 1 or 0 it uses
					// the singular, such as "0 Item".
					itemTypes ??= new List<ItemType>();
					int count = group.Elements.Count(c => itemTypes.Contains(c.ItemType));
					return count.ToString() + (count > 1
						                           ? " Items"
						                           : " Item");
				}

				if (Item is ItemBase itemBase)
				{
					// Shows the stored date with the current culture's short date pattern.
					return itemBase.StoredTimestamp.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture);
				}

				if (Item is StoredView storedView)
				{
					return storedView.Database + " - " + storedView.Cube;
				}

				return string.Empty;
			}
		}

		public string Name
		{
			get => Item.Name;
			set
			{
				if (string.Equals(Name, value, StringComparison.Ordinal))
				{
					return;
				}

				Item.Name = value;
			}
		}

		public bool IsFavorite
		{
			get
			{
				if (Item is ItemBase itemBase)
				{
					return itemBase.IsFavorite;
				}

				return false;
			}
			set
			{
				// Items that are not ItemBase ignore the value and keep reporting false.
				if (IsFavorite == value)
				{
					return;
				}

				if (Item is ItemBase itemBase)
				{
					itemBase.IsFavorite = value;
				}
			}
		}

		public ItemType ItemType => Item.ItemType;

		public ImageSource? ImageSource
		{
			get
			{
				ImageSource? imageSource;
				if (ItemType == VelreBex.Model.Item.ItemType.Group)
				{
					imageSource = ImageSource.FromFile("Folder");
				}
				else if (ItemType == VelreBex.Model.Item.ItemType.StoredViews)
				{
					imageSource = ImageSource.FromFile("IconStoredView");
				}
				else
				{
					// The flag is set before the request, so repeated reads start at most one
					// fetch per wrapper; with no server, no fetch happens.
					if (!isFetched && remoteServer != null)
					{
						isFetched = true;
						FetchImage(remoteServer, Item as ItemBase);
					}

					try
					{
						string path = FileSystem.CacheDirectory + "/" + Item.ItemId + ".txt";
						if (File.Exists(path))
						{
							string svgFile = File.ReadAllText(path);
							imageSource = SvgImageSource.FromSvgString(svgFile);
						}
						else if (baseStream == null)
						{
							imageSource = null;
						}
						else
						{
							baseStream.Position = 0;
							// The new stream wraps the same byte array without copying it, which
							// gives each image source its own read position starting at 0.
							MemoryStream stream = new MemoryStream(baseStream.GetBuffer());
							stream.Position = 0;
							imageSource = ImageSource.FromStream(() => stream);
						}
					}
					catch (Exception exception)
					{
						// Any failure reading or parsing the cached file is logged, and the PNG
						// stream is used instead if one exists.
						this.Log().Info(exception.Message);
						if (baseStream == null)
						{
							imageSource = null;
						}
						else
						{
							baseStream.Position = 0;
							MemoryStream stream = new MemoryStream(baseStream.GetBuffer());
							stream.Position = 0;
							imageSource = ImageSource.FromStream(() => stream);
						}
					}					
				}

				return imageSource;
			}

			private set
			{
				if (Equals(ImageSource, value))
				{
					return;
				}
			}
		}

		public IList<MenuItem> ContextActions
		{
			get => contextActions;
			set
			{
				if (Equals(contextActions, value))
				{
					return;
				}

				contextActions = value;
			}
		}

		private void FetchImage(IRemoteServer server, ItemBase itemBase)
		{
			PreviewImageRequest request = new PreviewImageRequest
			{
				Item = itemBase
			};

			IResource<PreviewImage> imageResource = server.ResourceContainer.GetResource(request);
			imageResource.OnChange += (sender, update) =>
			{
				// Updates that arrive over a local connection are ignored.
				if (server.ConnectionHandler.Connection == VelreBex.Server.ConnectionHandler.Connection.Local)
				{
					return;
				}

				if (update.New.State == State.Finished && update.New.Content?.Image != null)
				{
					// Encoding runs on the thread pool, so the change handler returns without
					// waiting for it.
					ThreadPool.QueueUserWorkItem(async state => await PrepareStream(update));
				}
				else if (update.New.State == State.Finished)
				{
					ImageSource = null;
				}
			};
		}

		private async Task PrepareStream(ContentState<PreviewImage>.Update update)
		{
			this.Log().Info("Prepare image stream");
			MemoryStream stream = new MemoryStream();
			// Splat encodes the bitmap as PNG at quality 0.8 into the new stream.
			await update.New.Content.Image.Save(CompressedBitmapFormat.Png, 0.8f, stream);
			stream.Position = 0;
			// Assigned only after encoding completes and the position is rewound, so readers of
			// baseStream see the finished PNG.
			baseStream = stream;
			ImageSource = null;
		}
	}
}
