/*
 * Keeps one resource per ResourceKey and hands it out for cache requests, creating a
 * download-aware resource when the response type implements IDownloadResponse and a plain one
 * otherwise. Assigned server lists are pushed to every pooled resource, and ReloadAll forces a
 * reload of each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreBex.Request;
using VelreBex.Server;

namespace VelreBex.Resource
{
    public class ResourceContainer : IResourceContainer
    {
        public Dictionary<string, IAbstractResource> ResourcePool { get; } = new Dictionary<string, IAbstractResource>();
        private readonly object poolLock = new object();
        
        private IServer[] servers = new IServer[0];
        public IServer[] Servers
        {
            get => servers;
            set
            {
                servers = value;
                foreach (var resource in ResourcePool.Values)
                    resource.Servers = Servers;
            }
        }

        public void ReloadAll()
        {
            foreach (var resource in ResourcePool.Values)
                resource.Reload(force: true);
        }

        IResource<T> IResourceContainer.GetResource<T>(ICacheRequest<T> request)
        {
            var resourceKey = request.ResourceKey;
            IResource<T> resource;
            lock (poolLock)
            {
                if (ResourcePool.ContainsKey(resourceKey))
                {
                    // If the pooled entry was made for another response type, the cast gives null
                    // and null is returned; otherwise the new request replaces the stored one.
                    resource = ResourcePool[resourceKey] as IResource<T>;
                    if (resource != null)
                        resource.Request = request;
                }
                else
                {
                    if (typeof(T).GetInterfaces().Contains(typeof(IDownloadResponse)))
                    {
                        var generic = typeof(DownloadResource<>).MakeGenericType(typeof(T));
                        resource = (IResource<T>) Activator.CreateInstance(generic);
                    }
                    else
                    {
                        resource = new Resource<T>();
                    }

                    // Request is set before Servers, so the first load starts once servers are
                    // assigned.
                    resource.Request = request;
                    resource.Servers = Servers;
                    ResourcePool[resourceKey] = (IAbstractResource) resource;
                }
            }

            return resource;
        }
    }
}
