using System;
using System.Collections.Generic;
using Ixvera.IFace.Bami;
using Ixvera.Proglibs.AO;
using Dus = Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Client
{
    using BitmapInfo = Ixvera.RR.ThriftInterface.Generated.BitmapInfo;
    using FileInfo = Ixvera.RR.ThriftInterface.Generated.FileInfo;
    using openMode = Ixvera.RR.ThriftInterface.Generated.openMode;

    /// <summary>
    /// Server-side stub for one BAMI client: registration runs on the listener active object, and
    /// the internal bitmap calls are forwarded to the single session created there.
    /// </summary>
    public class IpcServerStubBami : IBamiServer
    {
        public Sender Sender { get; private set; }
        private IpcServerSessionStubBami _mIpcServerSessionStubBami;
        private readonly IActiveObject activeSender;
        private readonly IActiveObject activeListener;

        public IpcServerStubBami(IActiveObject activeSender, IActiveObject activeListener, Sender sender)
        {
            Dus.Dus.Trace2("IpcServerStubBami: creating a new instance");
            this.activeSender = activeSender;
            this.activeListener = activeListener;
            this.Sender = sender;
        }

        public IBamiSession RegisterClient(string ripUnitId, IBamiClient client)
        {
            Dus.Dus.Trace2("IBamiServer: Register client");
            // Registration runs on the listener thread so that the session field is written there,
            // and the caller blocks on Result until the session exists.
            return this.activeListener.Schedule<IpcServerSessionStubBami>(() =>
            {
                Dus.Dus.Assert(this.Sender != null, "No Sender");
                // The controller is told about the client before the local session is built, so
                // the session is never returned for an unannounced client.
                this.Sender.BAMIRegisterClient(ripUnitId);
                // A second registration overwrites this field, and later bitmap calls go to the
                // newest session only.
                _mIpcServerSessionStubBami = new IpcServerSessionStubBami(this.activeSender, activeListener, client, this);
                return _mIpcServerSessionStubBami;
            }).Result;
        }

        /// <summary>
        /// Calls clearBitmapPersistency of the parent client.
        /// </summary>
        /// <param name="bitmapId">Id of the bitmap</param>
        /// <param name="ripUnitId">RIP instance id</param>
        internal void ClearBitmapPersistency(int bitmapId, string ripUnitId)
        {
            // These forwarding methods need RegisterClient to have run first; before that, or
            // after UnregisterClient, the field is null and the call throws.
            _mIpcServerSessionStubBami.ClearBitmapPersistency(bitmapId, ripUnitId);
        }

        /// <summary>
        /// Calls clearBitmapsPersistency of the parent client.
        /// </summary>
        /// <param name="ids">List of id - ripUnitId pairs</param>
        internal void ClearBitmapsPersistency(List<BitmapIdData> ids)
        {
            _mIpcServerSessionStubBami.ClearBitmapsPersistency(ids);
        }

        /// <summary>
        /// Calls setBitmapPersistency of the parent client.
        /// </summary>
        /// <param name="bitmapId">Id of the bitmap</param>
        /// <param name="ripUnitId">RIP instance id</param>
        internal void SetBitmapPersistency(int bitmapId, string ripUnitId)
        {
            _mIpcServerSessionStubBami.SetBitmapPersistency(bitmapId, ripUnitId);
        }

        /// <summary>
        /// Calls setBitmapsPersistency of the parent client.
        /// </summary>
        /// <param name="ids">List of id - ripUnitId pairs</param>
        internal void SetBitmapsPersistency(List<BitmapIdData> ids)
        {
            _mIpcServerSessionStubBami.SetBitmapsPersistency(ids);
        }

        /// <summary>
        /// Calls attachBitmap of the parent client.
        /// </summary>
        /// <param name="bitmapId">Id of the bitmap</param>
        /// <param name="ripUnitId">RIP instance id</param>
        internal BitmapInfo AttachBitmap(int bitmapId, string ripUnitId)
        {
            // The remote BMMI result is copied field by field into the BAMI type, and the enum
            // type is carried as its integer value.
            Ixvera.IFace.Bmmi.BitmapInfo res = _mIpcServerSessionStubBami.AttachToRemoteBitmap(bitmapId, ripUnitId);
            return new BitmapInfo
            {
                BitmapType = (int)res.Type,
                PixelWidth = res.PixelWidth,
                PixelHeight = res.PixelHeight,
                ResolutionX = res.ResolutionX,
                ResolutionY = res.ResolutionY,
                ExternalId = res.ExternalId,
                Sensitive = res.Sensitive,
                BitmapId = res.BitmapId,
                RipUnitId = res.RipUnitId,
                BitmapSize = res.Size,
                BitmapSizeCompressed = res.SizeCompressed
            };
        }

        /// <summary>
        /// Calls openBitmap of the parent client.
        /// </summary>
        /// <param name="bitmapId">Id of the bitmap</param>
        /// <param name="ripUnitId">RIP instance id</param>
        /// <param name="openMode">The opening mode needed (read or write)</param>
        internal FileInfo OpenBitmap(int bitmapId, string ripUnitId, openMode openMode)
        {
            // The wire open mode is cast to the BMMI one by value.
            Ixvera.IFace.Bmmi.OpenMode om = (Ixvera.IFace.Bmmi.OpenMode)openMode;
            Ixvera.IFace.Bmmi.FileInfo res = _mIpcServerSessionStubBami.OpenRemoteBitmap(bitmapId, ripUnitId, om);
            return new FileInfo
            {
                FileName = res.FileName,
                BitmapOffset = res.BitmapOffset,
                BitmapSize = res.BitmapSize
            };
        }

        /// <summary>
        /// Calls closeBitmap of the parent client.
        /// </summary>
        /// <param name="bitmapId">Id of the bitmap</param>
        /// <param name="ripUnitId">RIP instance id</param>
        internal void CloseBitmap(int bitmapId, string ripUnitId)
        {
            _mIpcServerSessionStubBami.CloseRemoteBitmap(bitmapId, ripUnitId);
        }

        /// <summary>
        /// Calls releaseBitmap of the parent client.
        /// </summary>
        /// <param name="bitmapId">Id of the bitmap</param>
        /// <param name="ripUnitId">RIP instance id</param>
        internal void ReleaseBitmap(int bitmapId, string ripUnitId)
        {
            _mIpcServerSessionStubBami.ReleaseRemoteBitmap(bitmapId, ripUnitId);
        }

        /// <summary>
        /// Unregister this client from the central controller.
        /// Only used for the specific case where the client
        /// couldn't be notified this has happened.
        /// </summary>
        public void UnregisterClient()
        {
            // Unlike the other stubs, this clears the field directly on the calling thread rather
            // than scheduling it on the listener.
            this._mIpcServerSessionStubBami = null;
        }
    }
}
