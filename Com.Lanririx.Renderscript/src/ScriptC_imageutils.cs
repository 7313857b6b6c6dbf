/*
 * Exposes the Java class com/lanririx/renderscript/ScriptC_imageutils to C# as a ScriptC subclass.
 * C# code can read its field and kernel IDs, get and set its script variables, and start its
 * forEach_ launches over Allocations. Calls from C# go through the shared _members table: each
 * public virtual member packs its arguments into a stack buffer and invokes the Java method by a
 * "name.signature" key. Calls from Java come in through static n_ callbacks, which the runtime
 * reaches through the delegate built by the handler named in each Register attribute. Each
 * callback finds the managed peer and calls the matching virtual member, so managed overrides also
 * answer calls made from Java. Every instance member works on the Java object behind this peer, so
 * that object must exist first, made either by the public constructor or by wrapping an existing
 * handle.
 */
using System;
using Android.Renderscripts;
using Android.Runtime;
using Java.Interop;

namespace Com.Lanririx.Renderscript;

/// <summary>
/// Maps this managed type to the named Java class. DoNotGenerateAcw tells the build not to emit a
/// Java callable wrapper for this type, so the existing Java class itself serves as the peer.
/// </summary>
[Register("com/lanririx/renderscript/ScriptC_imageutils", DoNotGenerateAcw = true)]
public class ScriptC_imageutils : ScriptC
{
    /// <summary>
    /// Per-class table holding the Java class reference and the method IDs, which it resolves from
    /// "name.signature" strings such as "get_angle.()F". Every constructor step, getter, setter and
    /// launch below goes through this one static instance, so all peers share the lookups.
    /// </summary>
    private static readonly JniPeerMembers _members = new XAPeerMembers("com/lanririx/renderscript/ScriptC_imageutils", typeof(ScriptC_imageutils));

    /// <summary>
    /// Raw JNI handle of the Java class. The new modifier hides the inherited member of the same
    /// name, so code asking this type for its class gets ScriptC_imageutils and not ScriptC.
    /// </summary>
    internal static new nint class_ref => _members.JniPeerType.PeerReference.Handle;

    /// <summary>
    /// Handing base-class code this type's table makes member lookups made through the base resolve
    /// against this Java class and not against its parent.
    /// </summary>
    public override Java.Interop.JniPeerMembers JniPeerMembers => _members;

    /// <summary>
    /// Reports which Java class this binding covers. XAPeerMembers reads it, along with
    /// ThresholdType, when deciding between a virtual and a non-virtual JNI call.
    /// </summary>
    protected override nint ThresholdClass => _members.JniPeerType.PeerReference.Handle;

    /// <summary>
    /// When an instance's runtime type matches this value, calls are dispatched virtually. For a
    /// managed subclass they are dispatched non-virtually against this class, so an override that
    /// calls base reaches the Java body instead of looping back into itself.
    /// </summary>
    protected override Type ThresholdType => _members.ManagedPeerType;

    /// <summary>
    /// Wraps a Java object reference that already exists. The ownership argument decides whether
    /// the new peer takes over the reference it is given or leaves it with the caller.
    /// </summary>
    protected ScriptC_imageutils(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    /// <summary>
    /// The descriptor (Landroid/renderscript/RenderScript;)V means one RenderScript parameter and
    /// no result. The base call with a zero handle defers creating the Java object to the body.
    /// </summary>
    [Register(".ctor", "(Landroid/renderscript/RenderScript;)V", "")]
    public unsafe ScriptC_imageutils(Android.Renderscripts.RenderScript rs)
        : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
    {
        // A non-zero handle means a Java object is already bound to this peer, so the constructor
        // returns without making a second one.
        if (base.Handle != IntPtr.Zero)
        {
            return;
        }

        // One slot, for the single parameter in the descriptor. The buffer lives on the stack only
        // until this constructor returns, and the JNI calls below finish before that.
        JniArgumentValue* __args = stackalloc JniArgumentValue[1];
        // A null context is sent as a zero handle, which Java receives as null. What the Java
        // constructor does with it is decided on the Java side.
        __args[0] = new JniArgumentValue((rs == null) ? IntPtr.Zero : ((Java.Lang.Object)rs).Handle);

        // Passes GetType() rather than this class, so a managed subclass gets a Java object of its
        // own registered type. The result is a local reference.
        var __r = _members.InstanceMethods.StartCreateInstance("(Landroid/renderscript/RenderScript;)V", GetType(), __args);
        // The handle is bound before FinishCreateInstance, so any Java callback made while the
        // Java constructor runs can already find this peer. TransferLocalRef lets the peer take
        // over the local reference from StartCreateInstance.
        SetHandle(__r.Handle, JniHandleOwnership.TransferLocalRef);
        // Runs the Java constructor on the object just bound, with the same argument buffer, which
        // ends the two-step creation.
        _members.InstanceMethods.FinishCreateInstance("(Landroid/renderscript/RenderScript;)V", this, __args);
    }

    /// <summary>
    /// Holds the delegate Java calls for getFieldID_angle. Keeping it in a static field stops the
    /// garbage collector from reclaiming it while native code may still hold a pointer to it.
    /// </summary>
    private static Delegate? cb_getFieldID_angle;

    /// <summary>
    /// Named as the connector in the Register attribute of FieldID_angle, so the runtime asks for
    /// it when it registers native methods for an overriding subclass. The first call builds the
    /// delegate and later calls reuse it.
    /// </summary>
    private static Delegate GetGetFieldID_angleHandler()
    {
        // JNINativeWrapper wraps the callback so a managed exception is handled at the JNI
        // boundary and does not unwind through native frames. The Func arguments are the JNIEnv
        // pointer and the receiver handle, and it returns an object handle.
        return cb_getFieldID_angle ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetFieldID_angle));
    }

    /// <summary>
    /// Entry point from Java. DoNotTransfer finds the peer without taking over the caller's
    /// reference. The possibly overridden property is read and returned as a new local reference,
    /// or as zero when it is null.
    /// </summary>
    private static nint n_GetFieldID_angle(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.FieldID_angle);
    }

    /// <summary>
    /// Returns the RenderScript FieldID for the script global angle, which ScriptGroup building
    /// uses to refer to that global. It is null when Java returns null.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.FieldID? FieldID_angle
    {
        [Register("getFieldID_angle", "()Landroid/renderscript/Script$FieldID;", "GetGetFieldID_angleHandler")]
        get
        {
            // The key is the method name, a dot, then the JNI descriptor.
            // ()Landroid/renderscript/Script$FieldID; means no parameters and a FieldID result.
            const string __id = "getFieldID_angle.()Landroid/renderscript/Script$FieldID;";
            // No argument buffer is needed because the descriptor lists no parameters. The call
            // returns a local reference that the next line consumes.
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            // TransferLocalRef lets GetObject release the returned local reference after finding
            // or creating the managed wrapper, so repeated reads do not pile up local references.
            return GetObject<Android.Renderscripts.Script.FieldID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Static cache for the getFieldID_bgColor callback delegate, kept for the same lifetime reason
    /// as the angle delegate above.
    /// </summary>
    private static Delegate? cb_getFieldID_bgColor;

    private static Delegate GetGetFieldID_bgColorHandler()
    {
        // The first request builds the wrapped delegate and later requests return the cached one.
        // Two threads asking at the same moment could each build one, and the last assignment is
        // kept.
        return cb_getFieldID_bgColor ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetFieldID_bgColor));
    }

    /// <summary>
    /// Java-to-managed path for bgColor's field ID. It finds this type's peer and forwards to the
    /// virtual property, so a subclass override answers Java callers too.
    /// </summary>
    private static nint n_GetFieldID_bgColor(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.FieldID_bgColor);
    }

    /// <summary>
    /// FieldID for the bgColor global, with the same null and reference-ownership rules as
    /// FieldID_angle.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.FieldID? FieldID_bgColor
    {
        [Register("getFieldID_bgColor", "()Landroid/renderscript/Script$FieldID;", "GetGetFieldID_bgColorHandler")]
        get
        {
            const string __id = "getFieldID_bgColor.()Landroid/renderscript/Script$FieldID;";
            // The receiver is this instance's Java object. If the Java side returns null, the
            // GetObject call below gives null.
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.FieldID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Callback delegate cache for the inHeight field ID, created only on first use.
    /// </summary>
    private static Delegate? cb_getFieldID_inHeight;

    private static Delegate GetGetFieldID_inHeightHandler()
    {
        return cb_getFieldID_inHeight ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetFieldID_inHeight));
    }

    /// <summary>
    /// Turns the managed result into a fresh local JNI handle that Java owns after the return.
    /// </summary>
    private static nint n_GetFieldID_inHeight(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.FieldID_inHeight);
    }

    /// <summary>
    /// FieldID for the inHeight global. Each read makes a new JNI call and does not cache the ID on
    /// the managed side.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.FieldID? FieldID_inHeight
    {
        [Register("getFieldID_inHeight", "()Landroid/renderscript/Script$FieldID;", "GetGetFieldID_inHeightHandler")]
        get
        {
            const string __id = "getFieldID_inHeight.()Landroid/renderscript/Script$FieldID;";
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.FieldID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Delegate cache for the inImage field ID callback.
    /// </summary>
    private static Delegate? cb_getFieldID_inImage;

    private static Delegate GetGetFieldID_inImageHandler()
    {
        return cb_getFieldID_inImage ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetFieldID_inImage));
    }

    /// <summary>
    /// DoNotTransfer leaves the JNI handle for the receiver owned by the Java caller, since the
    /// peer lookup only borrows it.
    /// </summary>
    private static nint n_GetFieldID_inImage(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.FieldID_inImage);
    }

    /// <summary>
    /// FieldID for the inImage global, which the set_inImage and get_inImage members below also
    /// work with through their own Java methods.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.FieldID? FieldID_inImage
    {
        [Register("getFieldID_inImage", "()Landroid/renderscript/Script$FieldID;", "GetGetFieldID_inImageHandler")]
        get
        {
            const string __id = "getFieldID_inImage.()Landroid/renderscript/Script$FieldID;";
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.FieldID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Delegate cache for the inWidth field ID callback.
    /// </summary>
    private static Delegate? cb_getFieldID_inWidth;

    private static Delegate GetGetFieldID_inWidthHandler()
    {
        return cb_getFieldID_inWidth ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetFieldID_inWidth));
    }

    private static nint n_GetFieldID_inWidth(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.FieldID_inWidth);
    }

    /// <summary>
    /// FieldID for the inWidth global. The C# member is a read-only property whose getter maps to
    /// the Java method getFieldID_inWidth.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.FieldID? FieldID_inWidth
    {
        [Register("getFieldID_inWidth", "()Landroid/renderscript/Script$FieldID;", "GetGetFieldID_inWidthHandler")]
        get
        {
            const string __id = "getFieldID_inWidth.()Landroid/renderscript/Script$FieldID;";
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.FieldID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Delegate cache for the outCroppedImage field ID callback.
    /// </summary>
    private static Delegate? cb_getFieldID_outCroppedImage;

    private static Delegate GetGetFieldID_outCroppedImageHandler()
    {
        return cb_getFieldID_outCroppedImage ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetFieldID_outCroppedImage));
    }

    private static nint n_GetFieldID_outCroppedImage(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.FieldID_outCroppedImage);
    }

    /// <summary>
    /// FieldID for the outCroppedImage global, with the same lookup and transfer of the returned
    /// reference as the other field ID properties.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.FieldID? FieldID_outCroppedImage
    {
        [Register("getFieldID_outCroppedImage", "()Landroid/renderscript/Script$FieldID;", "GetGetFieldID_outCroppedImageHandler")]
        get
        {
            const string __id = "getFieldID_outCroppedImage.()Landroid/renderscript/Script$FieldID;";
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.FieldID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Delegate cache for the xStart field ID callback.
    /// </summary>
    private static Delegate? cb_getFieldID_xStart;

    private static Delegate GetGetFieldID_xStartHandler()
    {
        return cb_getFieldID_xStart ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetFieldID_xStart));
    }

    private static nint n_GetFieldID_xStart(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.FieldID_xStart);
    }

    /// <summary>
    /// FieldID for the xStart global. The global's value is reached through Get_xStart and
    /// Set_xStart as a 64-bit long.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.FieldID? FieldID_xStart
    {
        [Register("getFieldID_xStart", "()Landroid/renderscript/Script$FieldID;", "GetGetFieldID_xStartHandler")]
        get
        {
            const string __id = "getFieldID_xStart.()Landroid/renderscript/Script$FieldID;";
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.FieldID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Delegate cache for the yStart field ID callback, the last of the field ID group.
    /// </summary>
    private static Delegate? cb_getFieldID_yStart;

    private static Delegate GetGetFieldID_yStartHandler()
    {
        return cb_getFieldID_yStart ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetFieldID_yStart));
    }

    private static nint n_GetFieldID_yStart(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.FieldID_yStart);
    }

    /// <summary>
    /// FieldID for the yStart global, read the same way as the xStart one.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.FieldID? FieldID_yStart
    {
        [Register("getFieldID_yStart", "()Landroid/renderscript/Script$FieldID;", "GetGetFieldID_yStartHandler")]
        get
        {
            const string __id = "getFieldID_yStart.()Landroid/renderscript/Script$FieldID;";
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.FieldID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Kernel ID callbacks use the same cache pattern as the field ID ones. Only the returned type,
    /// Script.KernelID, differs.
    /// </summary>
    private static Delegate? cb_getKernelID_crop;

    private static Delegate GetGetKernelID_cropHandler()
    {
        return cb_getKernelID_crop ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetKernelID_crop));
    }

    /// <summary>
    /// Java-to-managed path for the crop kernel ID, returning a new local handle, or zero when the
    /// property yields null.
    /// </summary>
    private static nint n_GetKernelID_crop(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.KernelID_crop);
    }

    /// <summary>
    /// Returns the RenderScript KernelID for the crop kernel, which ScriptGroup building uses to
    /// name a kernel. It is null when Java returns null.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.KernelID? KernelID_crop
    {
        [Register("getKernelID_crop", "()Landroid/renderscript/Script$KernelID;", "GetGetKernelID_cropHandler")]
        get
        {
            // The descriptor ()Landroid/renderscript/Script$KernelID; has no parameters and
            // returns a KernelID, so the call passes no argument buffer.
            const string __id = "getKernelID_crop.()Landroid/renderscript/Script$KernelID;";
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.KernelID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Delegate cache for the flip kernel ID callback.
    /// </summary>
    private static Delegate? cb_getKernelID_flip;

    private static Delegate GetGetKernelID_flipHandler()
    {
        return cb_getKernelID_flip ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetKernelID_flip));
    }

    private static nint n_GetKernelID_flip(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.KernelID_flip);
    }

    /// <summary>
    /// KernelID for the flip kernel. It is fetched through Java on every read.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.KernelID? KernelID_flip
    {
        [Register("getKernelID_flip", "()Landroid/renderscript/Script$KernelID;", "GetGetKernelID_flipHandler")]
        get
        {
            const string __id = "getKernelID_flip.()Landroid/renderscript/Script$KernelID;";
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.KernelID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Delegate cache for the mirror kernel ID callback.
    /// </summary>
    private static Delegate? cb_getKernelID_mirror;

    private static Delegate GetGetKernelID_mirrorHandler()
    {
        return cb_getKernelID_mirror ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetKernelID_mirror));
    }

    private static nint n_GetKernelID_mirror(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.KernelID_mirror);
    }

    /// <summary>
    /// KernelID for the mirror kernel, with the same null and ownership handling as the other
    /// kernel IDs.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.KernelID? KernelID_mirror
    {
        [Register("getKernelID_mirror", "()Landroid/renderscript/Script$KernelID;", "GetGetKernelID_mirrorHandler")]
        get
        {
            const string __id = "getKernelID_mirror.()Landroid/renderscript/Script$KernelID;";
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.KernelID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Delegate cache for the rotate kernel ID callback.
    /// </summary>
    private static Delegate? cb_getKernelID_rotate;

    private static Delegate GetGetKernelID_rotateHandler()
    {
        return cb_getKernelID_rotate ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetKernelID_rotate));
    }

    private static nint n_GetKernelID_rotate(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.KernelID_rotate);
    }

    /// <summary>
    /// KernelID for the rotate kernel. It is separate from the three fixed-angle rotate kernel IDs
    /// that follow.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.KernelID? KernelID_rotate
    {
        [Register("getKernelID_rotate", "()Landroid/renderscript/Script$KernelID;", "GetGetKernelID_rotateHandler")]
        get
        {
            const string __id = "getKernelID_rotate.()Landroid/renderscript/Script$KernelID;";
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.KernelID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Delegate cache for the rotate180cw kernel ID callback.
    /// </summary>
    private static Delegate? cb_getKernelID_rotate180cw;

    private static Delegate GetGetKernelID_rotate180cwHandler()
    {
        return cb_getKernelID_rotate180cw ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetKernelID_rotate180cw));
    }

    private static nint n_GetKernelID_rotate180cw(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.KernelID_rotate180cw);
    }

    /// <summary>
    /// KernelID for the rotate180cw kernel.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.KernelID? KernelID_rotate180cw
    {
        [Register("getKernelID_rotate180cw", "()Landroid/renderscript/Script$KernelID;", "GetGetKernelID_rotate180cwHandler")]
        get
        {
            const string __id = "getKernelID_rotate180cw.()Landroid/renderscript/Script$KernelID;";
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.KernelID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Delegate cache for the rotate270cw kernel ID callback.
    /// </summary>
    private static Delegate? cb_getKernelID_rotate270cw;

    private static Delegate GetGetKernelID_rotate270cwHandler()
    {
        return cb_getKernelID_rotate270cw ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetKernelID_rotate270cw));
    }

    private static nint n_GetKernelID_rotate270cw(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.KernelID_rotate270cw);
    }

    /// <summary>
    /// KernelID for the rotate270cw kernel.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.KernelID? KernelID_rotate270cw
    {
        [Register("getKernelID_rotate270cw", "()Landroid/renderscript/Script$KernelID;", "GetGetKernelID_rotate270cwHandler")]
        get
        {
            const string __id = "getKernelID_rotate270cw.()Landroid/renderscript/Script$KernelID;";
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.KernelID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Delegate cache for the rotate90cw kernel ID callback, the last of the kernel ID group.
    /// </summary>
    private static Delegate? cb_getKernelID_rotate90cw;

    private static Delegate GetGetKernelID_rotate90cwHandler()
    {
        return cb_getKernelID_rotate90cw ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_GetKernelID_rotate90cw));
    }

    private static nint n_GetKernelID_rotate90cw(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.KernelID_rotate90cw);
    }

    /// <summary>
    /// KernelID for the rotate90cw kernel.
    /// </summary>
    public virtual unsafe Android.Renderscripts.Script.KernelID? KernelID_rotate90cw
    {
        [Register("getKernelID_rotate90cw", "()Landroid/renderscript/Script$KernelID;", "GetGetKernelID_rotate90cwHandler")]
        get
        {
            const string __id = "getKernelID_rotate90cw.()Landroid/renderscript/Script$KernelID;";
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
            return GetObject<Android.Renderscripts.Script.KernelID>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }
    }

    /// <summary>
    /// Delegate cache for the one-argument forEach_crop callback. The Action shape has no return
    /// value because the Java method returns void.
    /// </summary>
    private static Delegate? cb_forEach_crop_Landroid_renderscript_Allocation_;

    private static Delegate GetForEach_crop_Landroid_renderscript_Allocation_Handler()
    {
        return cb_forEach_crop_Landroid_renderscript_Allocation_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint>(n_ForEach_crop_Landroid_renderscript_Allocation_));
    }

    /// <summary>
    /// The ! after GetObject only silences nullable warnings. If Java passes null for the
    /// Allocation, the override still receives null.
    /// </summary>
    private static void n_ForEach_crop_Landroid_renderscript_Allocation_(nint jnienv, nint native__this, nint native_ain)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_crop(ain);
    }

    /// <summary>
    /// Starts Java forEach_crop with a single Allocation and no output Allocation parameter, unlike
    /// the flip, mirror and rotate launches below. It returns nothing.
    /// </summary>
    [Register("forEach_crop", "(Landroid/renderscript/Allocation;)V", "GetForEach_crop_Landroid_renderscript_Allocation_Handler")]
    public virtual unsafe void ForEach_crop(Android.Renderscripts.Allocation? ain)
    {
        const string __id = "forEach_crop.(Landroid/renderscript/Allocation;)V";
        // One slot, matching the single Allocation in the descriptor
        // (Landroid/renderscript/Allocation;)V.
        JniArgumentValue* __args = stackalloc JniArgumentValue[1];
        // The cast to Java.Lang.Object reads the JNI handle. A null Allocation becomes a zero
        // handle, which reaches Java as null.
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        // Void result. Whatever the Java method does is not reported back through this call.
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the forEach_crop overload that also takes LaunchOptions.
    /// </summary>
    private static Delegate? cb_forEach_crop_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_;

    private static Delegate GetForEach_crop_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler()
    {
        return cb_forEach_crop_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint, nint>(n_ForEach_crop_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_));
    }

    /// <summary>
    /// Wraps each incoming handle without taking ownership, then forwards both objects in their
    /// Java order to the overridable overload.
    /// </summary>
    private static void n_ForEach_crop_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_(nint jnienv, nint native__this, nint native_ain, nint native_sc)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        var sc = GetObject<Android.Renderscripts.Script.LaunchOptions>(native_sc, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_crop(ain, sc);
    }

    /// <summary>
    /// Adds a LaunchOptions argument, which in RenderScript can limit a launch to a sub-range of
    /// cells. Passing null sends Java null.
    /// </summary>
    [Register("forEach_crop", "(Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V", "GetForEach_crop_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler")]
    public virtual unsafe void ForEach_crop(Android.Renderscripts.Allocation? ain, Android.Renderscripts.Script.LaunchOptions? sc)
    {
        const string __id = "forEach_crop.(Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V";
        // Two slots, filled in descriptor order: Allocation first, LaunchOptions second. Putting
        // them in the other order would hand Java objects of the wrong type.
        JniArgumentValue* __args = stackalloc JniArgumentValue[2];
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        __args[1] = new JniArgumentValue((sc == null) ? IntPtr.Zero : ((Java.Lang.Object)sc).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the two-Allocation forEach_flip callback. Its Action carries four
    /// handles: JNIEnv, receiver, input and output.
    /// </summary>
    private static Delegate? cb_forEach_flip_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_;

    private static Delegate GetForEach_flip_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Handler()
    {
        return cb_forEach_flip_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint, nint>(n_ForEach_flip_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_));
    }

    /// <summary>
    /// Java-to-managed path. Input and output handles are wrapped separately and passed in the same
    /// order to the overridable method.
    /// </summary>
    private static void n_ForEach_flip_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_(nint jnienv, nint native__this, nint native_ain, nint native_aout)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        var aout = GetObject<Android.Renderscripts.Allocation>(native_aout, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_flip(ain, aout);
    }

    /// <summary>
    /// Starts Java forEach_flip with the input Allocation first and the output second. The handles
    /// are passed by position, so swapping the arguments swaps their roles on the Java side.
    /// </summary>
    [Register("forEach_flip", "(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;)V", "GetForEach_flip_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Handler")]
    public virtual unsafe void ForEach_flip(Android.Renderscripts.Allocation? ain, Android.Renderscripts.Allocation? aout)
    {
        const string __id = "forEach_flip.(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;)V";
        // Two slots for the two Allocation parameters in
        // (Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;)V.
        JniArgumentValue* __args = stackalloc JniArgumentValue[2];
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        __args[1] = new JniArgumentValue((aout == null) ? IntPtr.Zero : ((Java.Lang.Object)aout).Handle);
        // Dispatched virtually for this exact type and non-virtually for managed subclasses,
        // through the threshold members.
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the forEach_flip overload with LaunchOptions. Its Action has five handle
    /// parameters.
    /// </summary>
    private static Delegate? cb_forEach_flip_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_;

    private static Delegate GetForEach_flip_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler()
    {
        return cb_forEach_flip_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint, nint, nint>(n_ForEach_flip_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_));
    }

    /// <summary>
    /// Same forwarding as the two-Allocation callback, with a third wrapped object for the
    /// LaunchOptions.
    /// </summary>
    private static void n_ForEach_flip_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_(nint jnienv, nint native__this, nint native_ain, nint native_aout, nint native_sc)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        var aout = GetObject<Android.Renderscripts.Allocation>(native_aout, JniHandleOwnership.DoNotTransfer)!;
        var sc = GetObject<Android.Renderscripts.Script.LaunchOptions>(native_sc, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_flip(ain, aout, sc);
    }

    /// <summary>
    /// Flip launch that also passes LaunchOptions to the Java method. Each argument can be null,
    /// and each null is sent as a zero handle.
    /// </summary>
    [Register("forEach_flip", "(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V", "GetForEach_flip_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler")]
    public virtual unsafe void ForEach_flip(Android.Renderscripts.Allocation? ain, Android.Renderscripts.Allocation? aout, Android.Renderscripts.Script.LaunchOptions? sc)
    {
        const string __id = "forEach_flip.(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V";
        // Three slots: input, output, LaunchOptions. The count must match the three parameters in
        // the descriptor, or the JNI call would read past the buffer.
        JniArgumentValue* __args = stackalloc JniArgumentValue[3];
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        __args[1] = new JniArgumentValue((aout == null) ? IntPtr.Zero : ((Java.Lang.Object)aout).Handle);
        __args[2] = new JniArgumentValue((sc == null) ? IntPtr.Zero : ((Java.Lang.Object)sc).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the two-Allocation forEach_mirror callback.
    /// </summary>
    private static Delegate? cb_forEach_mirror_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_;

    private static Delegate GetForEach_mirror_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Handler()
    {
        return cb_forEach_mirror_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint, nint>(n_ForEach_mirror_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_));
    }

    /// <summary>
    /// Forwards Java's mirror launch to the virtual method, so a managed override sees calls that
    /// start in Java.
    /// </summary>
    private static void n_ForEach_mirror_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_(nint jnienv, nint native__this, nint native_ain, nint native_aout)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        var aout = GetObject<Android.Renderscripts.Allocation>(native_aout, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_mirror(ain, aout);
    }

    /// <summary>
    /// Starts Java forEach_mirror with input then output Allocation, packed the same way as the
    /// flip launch.
    /// </summary>
    [Register("forEach_mirror", "(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;)V", "GetForEach_mirror_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Handler")]
    public virtual unsafe void ForEach_mirror(Android.Renderscripts.Allocation? ain, Android.Renderscripts.Allocation? aout)
    {
        const string __id = "forEach_mirror.(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;)V";
        // Two slots, in descriptor order, for the input and output Allocations.
        JniArgumentValue* __args = stackalloc JniArgumentValue[2];
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        __args[1] = new JniArgumentValue((aout == null) ? IntPtr.Zero : ((Java.Lang.Object)aout).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the mirror overload with LaunchOptions.
    /// </summary>
    private static Delegate? cb_forEach_mirror_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_;

    private static Delegate GetForEach_mirror_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler()
    {
        return cb_forEach_mirror_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint, nint, nint>(n_ForEach_mirror_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_));
    }

    /// <summary>
    /// The LaunchOptions handle is wrapped as Script.LaunchOptions, the nested type named by
    /// Script$LaunchOptions in the descriptor.
    /// </summary>
    private static void n_ForEach_mirror_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_(nint jnienv, nint native__this, nint native_ain, nint native_aout, nint native_sc)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        var aout = GetObject<Android.Renderscripts.Allocation>(native_aout, JniHandleOwnership.DoNotTransfer)!;
        var sc = GetObject<Android.Renderscripts.Script.LaunchOptions>(native_sc, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_mirror(ain, aout, sc);
    }

    /// <summary>
    /// Mirror launch with LaunchOptions. The __id below must match the Register signature exactly,
    /// or the method lookup in _members will not find the Java method.
    /// </summary>
    [Register("forEach_mirror", "(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V", "GetForEach_mirror_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler")]
    public virtual unsafe void ForEach_mirror(Android.Renderscripts.Allocation? ain, Android.Renderscripts.Allocation? aout, Android.Renderscripts.Script.LaunchOptions? sc)
    {
        const string __id = "forEach_mirror.(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V";
        // Three slots for the two Allocations and the LaunchOptions.
        JniArgumentValue* __args = stackalloc JniArgumentValue[3];
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        __args[1] = new JniArgumentValue((aout == null) ? IntPtr.Zero : ((Java.Lang.Object)aout).Handle);
        __args[2] = new JniArgumentValue((sc == null) ? IntPtr.Zero : ((Java.Lang.Object)sc).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the two-Allocation forEach_rotate callback.
    /// </summary>
    private static Delegate? cb_forEach_rotate_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_;

    private static Delegate GetForEach_rotate_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Handler()
    {
        return cb_forEach_rotate_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint, nint>(n_ForEach_rotate_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_));
    }

    /// <summary>
    /// Java-to-managed path for the general rotate launch.
    /// </summary>
    private static void n_ForEach_rotate_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_(nint jnienv, nint native__this, nint native_ain, nint native_aout)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        var aout = GetObject<Android.Renderscripts.Allocation>(native_aout, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_rotate(ain, aout);
    }

    /// <summary>
    /// Starts Java forEach_rotate with input and output Allocations. The angle global, set through
    /// Set_angle, is a separate Java call and is not passed here.
    /// </summary>
    [Register("forEach_rotate", "(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;)V", "GetForEach_rotate_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Handler")]
    public virtual unsafe void ForEach_rotate(Android.Renderscripts.Allocation? ain, Android.Renderscripts.Allocation? aout)
    {
        const string __id = "forEach_rotate.(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;)V";
        // Two slots for the input and output handles.
        JniArgumentValue* __args = stackalloc JniArgumentValue[2];
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        __args[1] = new JniArgumentValue((aout == null) ? IntPtr.Zero : ((Java.Lang.Object)aout).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the rotate overload with LaunchOptions.
    /// </summary>
    private static Delegate? cb_forEach_rotate_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_;

    private static Delegate GetForEach_rotate_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler()
    {
        return cb_forEach_rotate_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint, nint, nint>(n_ForEach_rotate_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_));
    }

    /// <summary>
    /// Wraps the three borrowed handles and forwards them unchanged to the overridable overload.
    /// </summary>
    private static void n_ForEach_rotate_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_(nint jnienv, nint native__this, nint native_ain, nint native_aout, nint native_sc)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        var aout = GetObject<Android.Renderscripts.Allocation>(native_aout, JniHandleOwnership.DoNotTransfer)!;
        var sc = GetObject<Android.Renderscripts.Script.LaunchOptions>(native_sc, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_rotate(ain, aout, sc);
    }

    /// <summary>
    /// Rotate launch with LaunchOptions. A null LaunchOptions is sent as Java null, the same as the
    /// other arguments.
    /// </summary>
    [Register("forEach_rotate", "(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V", "GetForEach_rotate_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler")]
    public virtual unsafe void ForEach_rotate(Android.Renderscripts.Allocation? ain, Android.Renderscripts.Allocation? aout, Android.Renderscripts.Script.LaunchOptions? sc)
    {
        const string __id = "forEach_rotate.(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V";
        // Three slots. Index 2 holds LaunchOptions, matching its last position in the descriptor.
        JniArgumentValue* __args = stackalloc JniArgumentValue[3];
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        __args[1] = new JniArgumentValue((aout == null) ? IntPtr.Zero : ((Java.Lang.Object)aout).Handle);
        __args[2] = new JniArgumentValue((sc == null) ? IntPtr.Zero : ((Java.Lang.Object)sc).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the two-Allocation forEach_rotate180cw callback.
    /// </summary>
    private static Delegate? cb_forEach_rotate180cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_;

    private static Delegate GetForEach_rotate180cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Handler()
    {
        return cb_forEach_rotate180cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint, nint>(n_ForEach_rotate180cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_));
    }

    /// <summary>
    /// Java-to-managed path for the rotate180cw launch.
    /// </summary>
    private static void n_ForEach_rotate180cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_(nint jnienv, nint native__this, nint native_ain, nint native_aout)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        var aout = GetObject<Android.Renderscripts.Allocation>(native_aout, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_rotate180cw(ain, aout);
    }

    /// <summary>
    /// Starts Java forEach_rotate180cw with input then output Allocation. It takes no angle
    /// argument, unlike rotate's separate angle global.
    /// </summary>
    [Register("forEach_rotate180cw", "(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;)V", "GetForEach_rotate180cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Handler")]
    public virtual unsafe void ForEach_rotate180cw(Android.Renderscripts.Allocation? ain, Android.Renderscripts.Allocation? aout)
    {
        const string __id = "forEach_rotate180cw.(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;)V";
        // Two slots for the input and output handles.
        JniArgumentValue* __args = stackalloc JniArgumentValue[2];
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        __args[1] = new JniArgumentValue((aout == null) ? IntPtr.Zero : ((Java.Lang.Object)aout).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the rotate180cw overload with LaunchOptions.
    /// </summary>
    private static Delegate? cb_forEach_rotate180cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_;

    private static Delegate GetForEach_rotate180cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler()
    {
        return cb_forEach_rotate180cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint, nint, nint>(n_ForEach_rotate180cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_));
    }

    /// <summary>
    /// Forwards input, output and LaunchOptions, each wrapped without taking over the caller's
    /// reference.
    /// </summary>
    private static void n_ForEach_rotate180cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_(nint jnienv, nint native__this, nint native_ain, nint native_aout, nint native_sc)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        var aout = GetObject<Android.Renderscripts.Allocation>(native_aout, JniHandleOwnership.DoNotTransfer)!;
        var sc = GetObject<Android.Renderscripts.Script.LaunchOptions>(native_sc, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_rotate180cw(ain, aout, sc);
    }

    /// <summary>
    /// rotate180cw launch with LaunchOptions.
    /// </summary>
    [Register("forEach_rotate180cw", "(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V", "GetForEach_rotate180cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler")]
    public virtual unsafe void ForEach_rotate180cw(Android.Renderscripts.Allocation? ain, Android.Renderscripts.Allocation? aout, Android.Renderscripts.Script.LaunchOptions? sc)
    {
        const string __id = "forEach_rotate180cw.(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V";
        // Three slots in descriptor order.
        JniArgumentValue* __args = stackalloc JniArgumentValue[3];
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        __args[1] = new JniArgumentValue((aout == null) ? IntPtr.Zero : ((Java.Lang.Object)aout).Handle);
        __args[2] = new JniArgumentValue((sc == null) ? IntPtr.Zero : ((Java.Lang.Object)sc).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the two-Allocation forEach_rotate270cw callback.
    /// </summary>
    private static Delegate? cb_forEach_rotate270cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_;

    private static Delegate GetForEach_rotate270cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Handler()
    {
        return cb_forEach_rotate270cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint, nint>(n_ForEach_rotate270cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_));
    }

    /// <summary>
    /// Java-to-managed path for the rotate270cw launch.
    /// </summary>
    private static void n_ForEach_rotate270cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_(nint jnienv, nint native__this, nint native_ain, nint native_aout)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        var aout = GetObject<Android.Renderscripts.Allocation>(native_aout, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_rotate270cw(ain, aout);
    }

    /// <summary>
    /// Starts Java forEach_rotate270cw with input then output Allocation.
    /// </summary>
    [Register("forEach_rotate270cw", "(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;)V", "GetForEach_rotate270cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Handler")]
    public virtual unsafe void ForEach_rotate270cw(Android.Renderscripts.Allocation? ain, Android.Renderscripts.Allocation? aout)
    {
        const string __id = "forEach_rotate270cw.(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;)V";
        // Two slots for the input and output handles.
        JniArgumentValue* __args = stackalloc JniArgumentValue[2];
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        __args[1] = new JniArgumentValue((aout == null) ? IntPtr.Zero : ((Java.Lang.Object)aout).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the rotate270cw overload with LaunchOptions.
    /// </summary>
    private static Delegate? cb_forEach_rotate270cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_;

    private static Delegate GetForEach_rotate270cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler()
    {
        return cb_forEach_rotate270cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint, nint, nint>(n_ForEach_rotate270cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_));
    }

    /// <summary>
    /// Forwards the three wrapped objects to the overridable overload.
    /// </summary>
    private static void n_ForEach_rotate270cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_(nint jnienv, nint native__this, nint native_ain, nint native_aout, nint native_sc)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        var aout = GetObject<Android.Renderscripts.Allocation>(native_aout, JniHandleOwnership.DoNotTransfer)!;
        var sc = GetObject<Android.Renderscripts.Script.LaunchOptions>(native_sc, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_rotate270cw(ain, aout, sc);
    }

    /// <summary>
    /// rotate270cw launch with LaunchOptions.
    /// </summary>
    [Register("forEach_rotate270cw", "(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V", "GetForEach_rotate270cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler")]
    public virtual unsafe void ForEach_rotate270cw(Android.Renderscripts.Allocation? ain, Android.Renderscripts.Allocation? aout, Android.Renderscripts.Script.LaunchOptions? sc)
    {
        const string __id = "forEach_rotate270cw.(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V";
        // Three slots in descriptor order.
        JniArgumentValue* __args = stackalloc JniArgumentValue[3];
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        __args[1] = new JniArgumentValue((aout == null) ? IntPtr.Zero : ((Java.Lang.Object)aout).Handle);
        __args[2] = new JniArgumentValue((sc == null) ? IntPtr.Zero : ((Java.Lang.Object)sc).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the two-Allocation forEach_rotate90cw callback.
    /// </summary>
    private static Delegate? cb_forEach_rotate90cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_;

    private static Delegate GetForEach_rotate90cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Handler()
    {
        return cb_forEach_rotate90cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint, nint>(n_ForEach_rotate90cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_));
    }

    /// <summary>
    /// Java-to-managed path for the rotate90cw launch.
    /// </summary>
    private static void n_ForEach_rotate90cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_(nint jnienv, nint native__this, nint native_ain, nint native_aout)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        var aout = GetObject<Android.Renderscripts.Allocation>(native_aout, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_rotate90cw(ain, aout);
    }

    /// <summary>
    /// Starts Java forEach_rotate90cw with input then output Allocation.
    /// </summary>
    [Register("forEach_rotate90cw", "(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;)V", "GetForEach_rotate90cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Handler")]
    public virtual unsafe void ForEach_rotate90cw(Android.Renderscripts.Allocation? ain, Android.Renderscripts.Allocation? aout)
    {
        const string __id = "forEach_rotate90cw.(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;)V";
        // Two slots for the input and output handles.
        JniArgumentValue* __args = stackalloc JniArgumentValue[2];
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        __args[1] = new JniArgumentValue((aout == null) ? IntPtr.Zero : ((Java.Lang.Object)aout).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the rotate90cw overload with LaunchOptions, the last launch binding.
    /// </summary>
    private static Delegate? cb_forEach_rotate90cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_;

    private static Delegate GetForEach_rotate90cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler()
    {
        return cb_forEach_rotate90cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint, nint, nint>(n_ForEach_rotate90cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_));
    }

    /// <summary>
    /// Forwards input, output and LaunchOptions to the overridable overload.
    /// </summary>
    private static void n_ForEach_rotate90cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_(nint jnienv, nint native__this, nint native_ain, nint native_aout, nint native_sc)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var ain = GetObject<Android.Renderscripts.Allocation>(native_ain, JniHandleOwnership.DoNotTransfer)!;
        var aout = GetObject<Android.Renderscripts.Allocation>(native_aout, JniHandleOwnership.DoNotTransfer)!;
        var sc = GetObject<Android.Renderscripts.Script.LaunchOptions>(native_sc, JniHandleOwnership.DoNotTransfer)!;
        __this.ForEach_rotate90cw(ain, aout, sc);
    }

    /// <summary>
    /// rotate90cw launch with LaunchOptions.
    /// </summary>
    [Register("forEach_rotate90cw", "(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V", "GetForEach_rotate90cw_Landroid_renderscript_Allocation_Landroid_renderscript_Allocation_Landroid_renderscript_Script_LaunchOptions_Handler")]
    public virtual unsafe void ForEach_rotate90cw(Android.Renderscripts.Allocation? ain, Android.Renderscripts.Allocation? aout, Android.Renderscripts.Script.LaunchOptions? sc)
    {
        const string __id = "forEach_rotate90cw.(Landroid/renderscript/Allocation;Landroid/renderscript/Allocation;Landroid/renderscript/Script$LaunchOptions;)V";
        // Three slots in descriptor order.
        JniArgumentValue* __args = stackalloc JniArgumentValue[3];
        __args[0] = new JniArgumentValue((ain == null) ? IntPtr.Zero : ((Java.Lang.Object)ain).Handle);
        __args[1] = new JniArgumentValue((aout == null) ? IntPtr.Zero : ((Java.Lang.Object)aout).Handle);
        __args[2] = new JniArgumentValue((sc == null) ? IntPtr.Zero : ((Java.Lang.Object)sc).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the get_angle callback. Its Func returns a float straight to Java, with
    /// no handle conversion.
    /// </summary>
    private static Delegate? cb_get_angle;

    private static Delegate GetGet_angleHandler()
    {
        return cb_get_angle ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, float>(n_Get_angle));
    }

    /// <summary>
    /// Returns the possibly overridden float as is. Primitive results need no JNI reference
    /// handling.
    /// </summary>
    private static float n_Get_angle(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return __this.Get_angle();
    }

    /// <summary>
    /// Reads the angle value through Java get_angle. The descriptor ()F means no parameters and a
    /// 32-bit float result.
    /// </summary>
    [Register("get_angle", "()F", "GetGet_angleHandler")]
    public virtual unsafe float Get_angle()
    {
        const string __id = "get_angle.()F";
        // The call is chosen to match the descriptor's F. A call of another result type would not
        // fit this method's signature.
        float __rm = _members.InstanceMethods.InvokeVirtualSingleMethod(__id, this, null);
        return __rm;
    }

    /// <summary>
    /// Delegate cache for the get_bgColor callback, whose Func returns an int.
    /// </summary>
    private static Delegate? cb_get_bgColor;

    private static Delegate GetGet_bgColorHandler()
    {
        return cb_get_bgColor ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, int>(n_Get_bgColor));
    }

    /// <summary>
    /// Java-to-managed path, returning the int from the virtual getter.
    /// </summary>
    private static int n_Get_bgColor(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return __this.Get_bgColor();
    }

    [Register("get_bgColor", "()I", "GetGet_bgColorHandler")]
    public virtual unsafe int Get_bgColor()
    {
        const string __id = "get_bgColor.()I";
        int __rm = _members.InstanceMethods.InvokeVirtualInt32Method(__id, this, null);
        return __rm;
    }

    /// <summary>
    /// Delegate cache for the get_inHeight callback.
    /// </summary>
    private static Delegate? cb_get_inHeight;

    private static Delegate GetGet_inHeightHandler()
    {
        return cb_get_inHeight ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, int>(n_Get_inHeight));
    }

    private static int n_Get_inHeight(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return __this.Get_inHeight();
    }

    /// <summary>
    /// Reads inHeight as a 32-bit int via Java get_inHeight.
    /// </summary>
    [Register("get_inHeight", "()I", "GetGet_inHeightHandler")]
    public virtual unsafe int Get_inHeight()
    {
        const string __id = "get_inHeight.()I";
        int __rm = _members.InstanceMethods.InvokeVirtualInt32Method(__id, this, null);
        return __rm;
    }

    /// <summary>
    /// Delegate cache for the get_inImage callback. Unlike the number getters, it returns an object
    /// handle.
    /// </summary>
    private static Delegate? cb_get_inImage;

    private static Delegate GetGet_inImageHandler()
    {
        return cb_get_inImage ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_Get_inImage));
    }

    /// <summary>
    /// Converts the managed Allocation into a new local JNI handle for Java, or zero for null.
    /// </summary>
    private static nint n_Get_inImage(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.Get_inImage());
    }

    /// <summary>
    /// Returns the Allocation that Java get_inImage reports, wrapped as a managed peer, or null.
    /// </summary>
    [Register("get_inImage", "()Landroid/renderscript/Allocation;", "GetGet_inImageHandler")]
    public virtual unsafe Android.Renderscripts.Allocation? Get_inImage()
    {
        const string __id = "get_inImage.()Landroid/renderscript/Allocation;";
        var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
        // TransferLocalRef lets GetObject release the local reference once it has found or created
        // the Allocation wrapper.
        return GetObject<Android.Renderscripts.Allocation>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
    }

    /// <summary>
    /// Delegate cache for the get_inWidth callback.
    /// </summary>
    private static Delegate? cb_get_inWidth;

    private static Delegate GetGet_inWidthHandler()
    {
        return cb_get_inWidth ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, int>(n_Get_inWidth));
    }

    private static int n_Get_inWidth(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return __this.Get_inWidth();
    }

    /// <summary>
    /// Reads inWidth as a 32-bit int via Java get_inWidth.
    /// </summary>
    [Register("get_inWidth", "()I", "GetGet_inWidthHandler")]
    public virtual unsafe int Get_inWidth()
    {
        const string __id = "get_inWidth.()I";
        int __rm = _members.InstanceMethods.InvokeVirtualInt32Method(__id, this, null);
        return __rm;
    }

    /// <summary>
    /// Delegate cache for the get_outCroppedImage callback.
    /// </summary>
    private static Delegate? cb_get_outCroppedImage;

    private static Delegate GetGet_outCroppedImageHandler()
    {
        return cb_get_outCroppedImage ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, nint>(n_Get_outCroppedImage));
    }

    /// <summary>
    /// Returns the Allocation from the virtual getter as a fresh local handle that Java owns
    /// afterward.
    /// </summary>
    private static nint n_Get_outCroppedImage(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle(__this.Get_outCroppedImage());
    }

    /// <summary>
    /// Returns the Allocation that Java get_outCroppedImage reports, with the same null and
    /// reference rules as Get_inImage.
    /// </summary>
    [Register("get_outCroppedImage", "()Landroid/renderscript/Allocation;", "GetGet_outCroppedImageHandler")]
    public virtual unsafe Android.Renderscripts.Allocation? Get_outCroppedImage()
    {
        const string __id = "get_outCroppedImage.()Landroid/renderscript/Allocation;";
        var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
        return GetObject<Android.Renderscripts.Allocation>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
    }

    /// <summary>
    /// Delegate cache for the get_xStart callback. Its Func returns a 64-bit long.
    /// </summary>
    private static Delegate? cb_get_xStart;

    private static Delegate GetGet_xStartHandler()
    {
        return cb_get_xStart ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, long>(n_Get_xStart));
    }

    private static long n_Get_xStart(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return __this.Get_xStart();
    }

    /// <summary>
    /// Reads xStart via Java get_xStart. J in ()J is the JNI code for a 64-bit long, so the result
    /// uses the Int64 call.
    /// </summary>
    [Register("get_xStart", "()J", "GetGet_xStartHandler")]
    public virtual unsafe long Get_xStart()
    {
        const string __id = "get_xStart.()J";
        long __rm = _members.InstanceMethods.InvokeVirtualInt64Method(__id, this, null);
        return __rm;
    }

    /// <summary>
    /// Delegate cache for the get_yStart callback.
    /// </summary>
    private static Delegate? cb_get_yStart;

    private static Delegate GetGet_yStartHandler()
    {
        return cb_get_yStart ??= JNINativeWrapper.CreateDelegate(new Func<nint, nint, long>(n_Get_yStart));
    }

    private static long n_Get_yStart(nint jnienv, nint native__this)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return __this.Get_yStart();
    }

    /// <summary>
    /// Reads yStart as a 64-bit long via Java get_yStart, the same way as Get_xStart.
    /// </summary>
    [Register("get_yStart", "()J", "GetGet_yStartHandler")]
    public virtual unsafe long Get_yStart()
    {
        const string __id = "get_yStart.()J";
        long __rm = _members.InstanceMethods.InvokeVirtualInt64Method(__id, this, null);
        return __rm;
    }

    /// <summary>
    /// Delegate cache for the set_angle callback. Its Action takes the float as it comes from Java.
    /// </summary>
    private static Delegate? cb_set_angle_F;

    private static Delegate GetSet_angle_FHandler()
    {
        return cb_set_angle_F ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, float>(n_Set_angle_F));
    }

    /// <summary>
    /// Java-to-managed path. The float comes from Java and goes to the overridable setter
    /// unchanged.
    /// </summary>
    private static void n_Set_angle_F(nint jnienv, nint native__this, float v)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        __this.Set_angle(v);
    }

    /// <summary>
    /// Sends a float to Java set_angle. The descriptor (F)V means one float parameter and no
    /// result.
    /// </summary>
    [Register("set_angle", "(F)V", "GetSet_angle_FHandler")]
    public virtual unsafe void Set_angle(float v)
    {
        const string __id = "set_angle.(F)V";
        JniArgumentValue* __args = stackalloc JniArgumentValue[1];
        // The float overload of JniArgumentValue is used, so the value goes to Java as a jfloat.
        // For example, 90.0f arrives as 90.0.
        __args[0] = new JniArgumentValue(v);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the set_bgColor callback.
    /// </summary>
    private static Delegate? cb_set_bgColor_I;

    private static Delegate GetSet_bgColor_IHandler()
    {
        return cb_set_bgColor_I ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, int>(n_Set_bgColor_I));
    }

    private static void n_Set_bgColor_I(nint jnienv, nint native__this, int v)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        __this.Set_bgColor(v);
    }

    /// <summary>
    /// Sends a 32-bit int to Java set_bgColor. The descriptor is (I)V.
    /// </summary>
    [Register("set_bgColor", "(I)V", "GetSet_bgColor_IHandler")]
    public virtual unsafe void Set_bgColor(int v)
    {
        const string __id = "set_bgColor.(I)V";
        JniArgumentValue* __args = stackalloc JniArgumentValue[1];
        // The int overload of JniArgumentValue keeps all 32 bits. A negative value such as -1
        // arrives in Java as -1.
        __args[0] = new JniArgumentValue(v);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the set_inHeight callback.
    /// </summary>
    private static Delegate? cb_set_inHeight_I;

    private static Delegate GetSet_inHeight_IHandler()
    {
        return cb_set_inHeight_I ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, int>(n_Set_inHeight_I));
    }

    private static void n_Set_inHeight_I(nint jnienv, nint native__this, int v)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        __this.Set_inHeight(v);
    }

    /// <summary>
    /// Sends a 32-bit int to Java set_inHeight. The value is not range-checked on this side.
    /// </summary>
    [Register("set_inHeight", "(I)V", "GetSet_inHeight_IHandler")]
    public virtual unsafe void Set_inHeight(int v)
    {
        const string __id = "set_inHeight.(I)V";
        JniArgumentValue* __args = stackalloc JniArgumentValue[1];
        __args[0] = new JniArgumentValue(v);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the set_inImage callback, whose Action carries an object handle.
    /// </summary>
    private static Delegate? cb_set_inImage_Landroid_renderscript_Allocation_;

    private static Delegate GetSet_inImage_Landroid_renderscript_Allocation_Handler()
    {
        return cb_set_inImage_Landroid_renderscript_Allocation_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint>(n_Set_inImage_Landroid_renderscript_Allocation_));
    }

    /// <summary>
    /// Wraps the incoming Allocation handle without taking it over. A null handle reaches the
    /// override as null, since the ! does not check.
    /// </summary>
    private static void n_Set_inImage_Landroid_renderscript_Allocation_(nint jnienv, nint native__this, nint native_v)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var v = GetObject<Android.Renderscripts.Allocation>(native_v, JniHandleOwnership.DoNotTransfer)!;
        __this.Set_inImage(v);
    }

    /// <summary>
    /// Sends an Allocation to Java set_inImage. A null Allocation is sent as a zero handle, which
    /// Java receives as null.
    /// </summary>
    [Register("set_inImage", "(Landroid/renderscript/Allocation;)V", "GetSet_inImage_Landroid_renderscript_Allocation_Handler")]
    public virtual unsafe void Set_inImage(Android.Renderscripts.Allocation? v)
    {
        const string __id = "set_inImage.(Landroid/renderscript/Allocation;)V";
        JniArgumentValue* __args = stackalloc JniArgumentValue[1];
        // Only the JNI handle crosses to Java. The managed wrapper stays owned by the caller.
        __args[0] = new JniArgumentValue((v == null) ? IntPtr.Zero : ((Java.Lang.Object)v).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the set_inWidth callback.
    /// </summary>
    private static Delegate? cb_set_inWidth_I;

    private static Delegate GetSet_inWidth_IHandler()
    {
        return cb_set_inWidth_I ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, int>(n_Set_inWidth_I));
    }

    private static void n_Set_inWidth_I(nint jnienv, nint native__this, int v)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        __this.Set_inWidth(v);
    }

    /// <summary>
    /// Sends a 32-bit int to Java set_inWidth, packed like Set_inHeight.
    /// </summary>
    [Register("set_inWidth", "(I)V", "GetSet_inWidth_IHandler")]
    public virtual unsafe void Set_inWidth(int v)
    {
        const string __id = "set_inWidth.(I)V";
        JniArgumentValue* __args = stackalloc JniArgumentValue[1];
        __args[0] = new JniArgumentValue(v);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the set_outCroppedImage callback.
    /// </summary>
    private static Delegate? cb_set_outCroppedImage_Landroid_renderscript_Allocation_;

    private static Delegate GetSet_outCroppedImage_Landroid_renderscript_Allocation_Handler()
    {
        return cb_set_outCroppedImage_Landroid_renderscript_Allocation_ ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, nint>(n_Set_outCroppedImage_Landroid_renderscript_Allocation_));
    }

    /// <summary>
    /// Forwards Java's set_outCroppedImage call to the overridable setter with the wrapped
    /// Allocation.
    /// </summary>
    private static void n_Set_outCroppedImage_Landroid_renderscript_Allocation_(nint jnienv, nint native__this, nint native_v)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        var v = GetObject<Android.Renderscripts.Allocation>(native_v, JniHandleOwnership.DoNotTransfer)!;
        __this.Set_outCroppedImage(v);
    }

    /// <summary>
    /// Sends an Allocation to Java set_outCroppedImage, with the same null-to-zero-handle rule as
    /// Set_inImage.
    /// </summary>
    [Register("set_outCroppedImage", "(Landroid/renderscript/Allocation;)V", "GetSet_outCroppedImage_Landroid_renderscript_Allocation_Handler")]
    public virtual unsafe void Set_outCroppedImage(Android.Renderscripts.Allocation? v)
    {
        const string __id = "set_outCroppedImage.(Landroid/renderscript/Allocation;)V";
        JniArgumentValue* __args = stackalloc JniArgumentValue[1];
        __args[0] = new JniArgumentValue((v == null) ? IntPtr.Zero : ((Java.Lang.Object)v).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the set_xStart callback. Its Action takes a 64-bit long.
    /// </summary>
    private static Delegate? cb_set_xStart_J;

    private static Delegate GetSet_xStart_JHandler()
    {
        return cb_set_xStart_J ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, long>(n_Set_xStart_J));
    }

    private static void n_Set_xStart_J(nint jnienv, nint native__this, long v)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        __this.Set_xStart(v);
    }

    /// <summary>
    /// Sends a 64-bit long to Java set_xStart. The descriptor is (J)V.
    /// </summary>
    [Register("set_xStart", "(J)V", "GetSet_xStart_JHandler")]
    public virtual unsafe void Set_xStart(long v)
    {
        const string __id = "set_xStart.(J)V";
        JniArgumentValue* __args = stackalloc JniArgumentValue[1];
        // The long overload of JniArgumentValue is used. An int argument such as 10 is widened by
        // C# to the long 10 before it is packed.
        __args[0] = new JniArgumentValue(v);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }

    /// <summary>
    /// Delegate cache for the set_yStart callback, the last callback binding in the class.
    /// </summary>
    private static Delegate? cb_set_yStart_J;

    private static Delegate GetSet_yStart_JHandler()
    {
        return cb_set_yStart_J ??= JNINativeWrapper.CreateDelegate(new Action<nint, nint, long>(n_Set_yStart_J));
    }

    private static void n_Set_yStart_J(nint jnienv, nint native__this, long v)
    {
        var __this = GetObject<ScriptC_imageutils>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        __this.Set_yStart(v);
    }

    /// <summary>
    /// Sends a 64-bit long to Java set_yStart, packed the same way as Set_xStart.
    /// </summary>
    [Register("set_yStart", "(J)V", "GetSet_yStart_JHandler")]
    public virtual unsafe void Set_yStart(long v)
    {
        const string __id = "set_yStart.(J)V";
        JniArgumentValue* __args = stackalloc JniArgumentValue[1];
        // One slot holding the long, read by Java as the jlong parameter from the descriptor.
        __args[0] = new JniArgumentValue(v);
        _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
    }
}
