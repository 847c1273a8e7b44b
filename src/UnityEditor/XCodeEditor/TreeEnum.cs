/*
 * Lists the Xcode source-tree bases that a file reference path may be relative to.
 */
using UnityEditor;
using UnityEngine;

namespace UnityEditor.XCodeEditor
{
	public enum TreeEnum
	{
		ABSOLUTE,
		GROUP,
		BUILT_PRODUCTS_DIR,
		DEVELOPER_DIR,
		SDKROOT,
		SOURCE_ROOT,
	}
}
