/*
 * Adds a publisher and a version to the id and name, and loads or saves them through a store node.
 * Load only fills fields that are still empty and only ever raises the version. Values already set
 * by the constructor or by an install therefore win over what the store holds. Version changes
 * reach subclasses through the protected OnVersionChanged hook, which the constructor wires up.
 */
namespace Syromex.AppFramework.Services
{
	using System;
	using System.Drawing;
	

 	using Syromex.AppFramework.Common;

	internal class BaseModuleInfo : NamespaceIdInfo, IBaseModuleInfo
	{
		protected string publisher;
		protected VersionInfo version = new VersionInfo();

		public BaseModuleInfo(string id, string name)
        {
			this.id = id;
			this.name = name;
			// Routes the version object's Changed event into the overridable
			// OnVersionChanged(EventArgs).
			version.Changed += new EventHandler(OnVersionChanged);
        }

        public override string ToString()
        {
			return string.Format("{0}, {1}, {2}, {3}", id, Name, version.Name, version.Code);
		}

		public virtual void Load(IProductionStoreNode node)
        {
			string strId = Convert.ToString(node.GetValue("Id", string.Empty));
			if (!string.IsNullOrEmpty(strId) && string.IsNullOrEmpty(id))
			{
				id = strId;
			}

			// name
			string strName = Convert.ToString(node.GetValue("Name", string.Empty));
			if (!string.IsNullOrEmpty(strName) && string.IsNullOrEmpty(name))
			{
				name = strName;
			}

			string strDescription = Convert.ToString(node.GetValue("Description", string.Empty));
			if (!string.IsNullOrEmpty(strDescription) && string.IsNullOrEmpty(description))
			{
				description = strDescription;
			}

			// VersionInfo
            VersionInfo loadedVersion = new VersionInfo();
            loadedVersion.Name = Convert.ToString(node.GetValue("Version", string.Empty));
            loadedVersion.Code = Convert.ToInt32(node.GetValue("VersionCode", 0));

            // The stored version replaces the current one only when it compares greater, so a
            // store holding an older version never downgrades it.
            if (loadedVersion.CompareTo(version) > 0)
            {
                version.Assign(loadedVersion);
			}
		}

		private void OnVersionChanged(object sender, EventArgs e)
		{
			OnVersionChanged(e);
		}

		protected virtual void OnVersionChanged(EventArgs e)
		{
		}

		public virtual void Save(IProductionStoreNode node)
        {
			node.SetValue("Id", id);
			node.SetValue("Name", name);
			// Description is written as an empty string rather than null; Id and Name are written
			// as they stand.
			node.SetValue("Description", description ?? string.Empty);
			node.SetValue("Version", version.Name);
			node.SetValue("VersionCode", version.Code);
		}

		public int CompareVersion(string versionName, int versionCode)
		{
			return version.CompareTo(versionName, versionCode);
		}

		public virtual byte[] GetIcon(Size resolution)
		{
			return null;
		}

		public string Publisher
		{
			get
			{
				return publisher;
			}
			set
			{
				publisher = value;
			}
		}

		public string VersionName
		{
			get
			{
				return version.Name;
			}
		}

		public int VersionCode
		{
			get
			{
				return version.Code;
			}
		}
	}
}
