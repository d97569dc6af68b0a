/*
 * File version item that adds the storage object id, bucket key, derivative URN, version number,
 * last modifier, size, date and thumbnail link to the base item. From parses these values out of
 * _data and _attributes. SetVersionNumber derives the padded version string and the display name,
 * and GetName returns that display name instead of the plain one. As in Content, setting
 * ParentContent copies the parent's Folder.
 */
using System;
using System.Collections.Generic;

namespace VALVIDEX.Model.Forge.DataManagement
{
	public class Version : BaseItem<Version>
	{
		private string _objectId;

		private string _bucketKey;

		private string _urn;

		private int _versionNumber;

		private string _versionString;

		private string _versionName;

		private string _lastModifiedUser;

		private long _fileSize;

		private DateTime _lastModifiedDate;

		private string _thumbnailHref;

		private Content _parentContent;

		public Content ParentContent
		{
			get
			{
				return _parentContent;
			}
			set
			{
				_parentContent = value;
				Folder = _parentContent.Folder;
			}
		}

		public Folder Folder { get; set; }

		public Version()
		{
		}

		public Version(string id, string name, string basicType, string extendedType, string objectId, string bucketKey, string urn, int versionNumber, string thumbnailHref)
			: base(id, name, basicType, extendedType)
		{
			_objectId = objectId;
			_bucketKey = bucketKey;
			_urn = urn;
			// Runs after the base constructor, because the display name is built from _name.
			SetVersionNumber(versionNumber);
			_thumbnailHref = thumbnailHref;
		}

		public override Version From(Dictionary<string, object> dictionary)
		{
			// Called first, because the reads below use the _data and _attributes of the base
			// item.
			base.From(dictionary);
			// The relationships, derivatives and data entries are required, so any missing one
			// throws.
			Dictionary<string, object> relationships = _data["relationships"] as Dictionary<string, object>;
			Dictionary<string, object> derivatives = relationships["derivatives"] as Dictionary<string, object>;
			Dictionary<string, object> derivativesData = derivatives["data"] as Dictionary<string, object>;
			_urn = derivativesData["id"] as string;
			// A missing versionNumber leaves 0, which is shown as "00".
			int versionNumber = 0;
			if (_attributes.TryGetValue("versionNumber", out var value))
			{
				versionNumber = Convert.ToInt32(value);
			}
			if (_attributes.TryGetValue("lastModifiedUserName", out var lastModifiedUserName))
			{
				_lastModifiedUser = lastModifiedUserName as string;
			}
			if (_attributes.TryGetValue("lastModifiedTime", out var lastModifiedTime))
			{
				_lastModifiedDate = Convert.ToDateTime(lastModifiedTime);
			}
			if (_attributes.TryGetValue("storageSize", out var storageSize))
			{
				_fileSize = Convert.ToInt64(storageSize);
			}
			// Rebuilds the version string and display name from the parsed number; for example,
			// version 3 of "site.ifc" gives "03" and "V03_site.ifc".
			SetVersionNumber(versionNumber);
			// The "thumbnails" key must exist in relationships, but its meta, link and href may be
			// missing, which leaves the href null.
			Dictionary<string, object> thumbnailLink = ((relationships["thumbnails"] as Dictionary<string, object>)?["meta"] as Dictionary<string, object>)?["link"] as Dictionary<string, object>;
			_thumbnailHref = thumbnailLink?["href"] as string;
			if (relationships.TryGetValue("storage", out var storage))
			{
				Dictionary<string, object> storageData = (storage as Dictionary<string, object>)["data"] as Dictionary<string, object>;
				_objectId = storageData["id"] as string;
				// The bucket key is the text between the third colon and the next slash, so the id
				// "a:b:c:bucket/file" gives "bucket". An id with fewer than three colons throws.
				_bucketKey = _objectId.Split(':')[3].Split('/')[0];
			}
			return this;
		}

		private void SetVersionNumber(int versionNumber)
		{
			_versionNumber = versionNumber;
			// PadLeft only pads up to two characters: 7 becomes "07", while 123 stays "123".
			_versionString = _versionNumber.ToString().PadLeft(2, '0');
			_versionName = "V" + _versionString + "_" + _name;
		}

		public override string GetName()
		{
			return _versionName;
		}

		public string GetVersionlessName()
		{
			return _name;
		}

		public string GetObjectId()
		{
			return _objectId;
		}

		public string GetBucketKey()
		{
			return _bucketKey;
		}

		public string GetVersion()
		{
			return _versionString;
		}

		public int GetVersionNumber()
		{
			return _versionNumber;
		}

		public string GetThumbnailHref()
		{
			return _thumbnailHref;
		}

		public string GetUrn()
		{
			return _urn;
		}

		public DateTime GetLastModifiedDate()
		{
			return _lastModifiedDate;
		}

		public string GetLastModfiedUser()
		{
			return _lastModifiedUser;
		}

		public long GetFileSize()
		{
			return _fileSize;
		}
	}
}
