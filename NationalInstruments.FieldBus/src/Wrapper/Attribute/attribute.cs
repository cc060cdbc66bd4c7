/*
 * Converts the attribute block that a native library returns for a named object into managed
 * structures. nifGetObjectAttributes calls the native getter through nifGetObjectAttributes32,
 * which fills a nifAttributes_t32 whose item field points at native memory. Depending on
 * item_type, it reads that memory as a FLAT_VAR32, FLAT_RECORD32 or FLAT_ARRAY32, copies numbers
 * as they are and turns each STRING32 pointer/length pair into a managed string. It then hands the
 * block back to nifFreeObjectAttributes32. The private structs mirror the native layouts field by
 * field, so their field order and types decide where every value is read from.
 */
using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.FieldBus.Wrapper.Attribute
{
    internal sealed class attribute
    {
        [DllImport("MSVCRT", EntryPoint = "free")]
        private static extern void free(IntPtr memblk);

        /*
         *     parameters:  ud              - user descriptor returned by "nifInitializeCommNormal"
         *                  name            - name of the object for which attributes are being retrived.
         *                  attr            - structure that receives the requested attributes.
         *
         *     description: nifGetObjectAttributes  function retrives attributes of 
         *                  objects and items as specified in HART specification  HCF_SPEC-183
         *                  "Application Master Services and Common Practice Command Specification".
	     *
	    */
        [DllImport("nifb.dll", EntryPoint = "nifGetObjectAttributes")]
        private static extern Int32 nifGetObjectAttributes32( Int32 ud, [MarshalAs(UnmanagedType.LPStr)] string name, out nifAttributes_t32 attr );

        /// <summary>
        /// Releases the native memory a successful nifGetObjectAttributes32 call attached to the
        /// block; it is passed by ref so the library sees the same item pointer it filled in.
        /// </summary>
        [DllImport("nifb.dll", EntryPoint = "nifFreeObjectAttributes")]
        private static extern Int32 nifFreeObjectAttributes32(ref nifAttributes_t32 attr);

        /// <summary>
        /// Returns the native status code unchanged. attr.item is filled only when the call
        /// succeeds, item_type is variable, record or array, and the item pointer is non-zero;
        /// otherwise it keeps whatever a fresh nifAttributes_t holds.
        /// </summary>
        public static unsafe Int32 nifGetObjectAttributes( Int32 ud, String name, out nifAttributes_t attr )
        {
            // An out parameter must be assigned on every path, including the early return on a
            // failed status.
            attr = new nifAttributes_t();

            nifAttributes_t32 attrIn = new nifAttributes_t32();
            attrIn.errors = new RETURN_LIST32();
            attrIn.errors.list = new Int16[ 288 ];
            // With out, the native side writes the whole struct, including item_type, the item
            // pointer and the inline errors list.
            Int32 status = nifGetObjectAttributes32( ud, name, out attrIn );
            // Any code other than SUCCESS is handed straight back, so the caller sees the
            // library's own error and an attr with default contents.
            if ( status != (Int32) ApiStatus.SUCCESS )
            {
                return status;
            }

            // item_type is copied before the branches, so the caller can tell which kind was
            // reported even when the item pointer is zero.
            attr.item_type = attrIn.item_type;
            if ( attrIn.item_type == (Int16) ItemType.VARIABLE )
            {
                // parse variable attributes of the item
                if ( attrIn.item != IntPtr.Zero )
                {
                    // PtrToStructure copies the native struct into a managed value, but its string
                    // and list fields still point into native memory. That memory is read only
                    // until nifFreeObjectAttributes32 at the end of the method.
                    FLAT_VAR32 var32 = (FLAT_VAR32) Marshal.PtrToStructure( attrIn.item, typeof( FLAT_VAR32 ) );
                    FLAT_VAR var = new FLAT_VAR();
                    
                    var.id = var32.id;

                    var.masks.attr_avail = var32.masks.attr_avail;
                    var.masks.bin_exists = var32.masks.bin_exists;
                    var.masks.bin_hooked = var32.masks.bin_hooked;
                    var.masks.dynamic = var32.masks.dynamic;

                    var.class_attr = var32.class_attr;

                    var.handling = var32.handling;

                    // PtrToStringAnsi with a length copies exactly len bytes, so a pointer with
                    // len 5 yields a five-character string without needing a terminator. A zero
                    // pointer becomes an empty string rather than null.
                    if ( var32.help.str != IntPtr.Zero )
                    {
                        var.help = Marshal.PtrToStringAnsi( var32.help.str, var32.help.len );
                    }
                    else
                    {
                        var.help = "";
                    }

                    if ( var32.label.str != IntPtr.Zero )
                    {
                        var.label = Marshal.PtrToStringAnsi( var32.label.str, var32.label.len );
                    }
                    else
                    {
                        var.label = "";
                    }

                    var.type_size.size = var32.type_size.size;		
                    var.type_size.type = var32.type_size.type;

                    if ( var32.display.str != IntPtr.Zero )
                    {
                        var.display = Marshal.PtrToStringAnsi( var32.display.str, var32.display.len );
                    }
                    else
                    {
                        var.display = "";
                    }
                    
                    if ( var32.edit.str != IntPtr.Zero )
                    {
                        var.edit = Marshal.PtrToStringAnsi( var32.edit.str, var32.edit.len );
                    }
                    else
                    {
                        var.edit = "";
                    }

                    // count drives both the array size and the read loop; limit is only copied.
                    var.enums.count = var32.enums.count;
                    var.enums.limit = var32.enums.limit;
                    // Every entry is pre-filled with empty desc and help and a fresh status, so
                    // entries keep non-null fields even when the list pointer or a string pointer
                    // is zero. A count of 0 gives an empty array.
                    var.enums.list = new ENUM_VALUE[ var.enums.count ];
                    for ( int i = 0; i < var.enums.count; i++ )
                    {
                        var.enums.list[ i ] = new ENUM_VALUE();
                        var.enums.list[ i ].status = new BIT_ENUM_STATUS();
                        var.enums.list[ i ].desc = "";
                        var.enums.list[ i ].help = "";
                    }
                    if ( var32.enums.list != IntPtr.Zero )
                    {
                        ENUM_VALUE32 enumValue32 = new ENUM_VALUE32();
                        // The stride is the marshalled size of ENUM_VALUE32, so with stride s
                        // element i is read at list + i*s. This relies on the native entries lying
                        // back to back with the same layout.
                        Int32 sizeEnum32 = Marshal.SizeOf( enumValue32 );
                        IntPtr ptrEnum32 = var32.enums.list;
                        for ( int i = 0; i < var.enums.count; i++, ptrEnum32 += sizeEnum32 )
                        {
                            ENUM_VALUE32 enumIn32 = (ENUM_VALUE32) Marshal.PtrToStructure( ptrEnum32, typeof( ENUM_VALUE32 ) );
                            // desc and help are overwritten only when their pointers are non-zero;
                            // otherwise the empty strings set above remain.
                            var.enums.list[ i ].evaled = enumIn32.evaled;
                            var.enums.list[ i ].val = enumIn32.val;
                            if ( enumIn32.desc.str != IntPtr.Zero )
                            {
                                var.enums.list[ i ].desc = Marshal.PtrToStringAnsi( enumIn32.desc.str, enumIn32.desc.len );
                            }
                            if ( enumIn32.help.str != IntPtr.Zero )
                            {
                                var.enums.list[ i ].help = Marshal.PtrToStringAnsi( enumIn32.help.str, enumIn32.help.len );
                            }
                            var.enums.list[ i ].func_class = enumIn32.func_class;
                            var.enums.list[ i ].status.status_class = enumIn32.status.status_class;
                            var.enums.list[ i ].actions = enumIn32.actions;
                        }
                    }

                    var.index_item_array = var32.index_item_array;

                    var.resp_codes = var32.resp_codes;

                    // misc is an optional pointer; when it is zero, var.misc keeps its default
                    // contents.
                    if ( var32.misc != IntPtr.Zero )
                    {
                        FLAT_VAR_MISC32 misc32 = (FLAT_VAR_MISC32) Marshal.PtrToStructure( var32.misc, typeof( FLAT_VAR_MISC32 ) );
                        if ( misc32.unit.str != IntPtr.Zero )
                        {
                            var.misc.unit = Marshal.PtrToStringAnsi( misc32.unit.str, misc32.unit.len );
                        }
                        var.misc.read_time_out = misc32.read_time_out;
                        var.misc.write_time_out = misc32.write_time_out;
                        // min_val uses the same count-sized array as enums; each EXPR gets a fresh
                        // val first so that val.d can be assigned into it.
                        var.misc.min_val.count = misc32.min_val.count;
                        var.misc.min_val.limit = misc32.min_val.limit;
                        var.misc.min_val.list = new EXPR[ var.misc.min_val.count ];
                        for ( int i = 0; i < var.misc.min_val.count; i++ )
                        {
                            var.misc.min_val.list[ i ].val = new val();
                        }
                        if ( misc32.min_val.list != IntPtr.Zero )
                        {
                            // EXPR has no separate native mirror here, so it serves directly as
                            // the layout read from memory, stepped by its marshalled size.
                            EXPR expr32 = new EXPR();
                            Int32 sizeExpr32 = Marshal.SizeOf( expr32 );
                            IntPtr ptrExpr32 = misc32.min_val.list;
                            for ( int i = 0; i < var.misc.min_val.count; i++, ptrExpr32 += sizeExpr32 )
                            {
                                EXPR exprIn32 = (EXPR) Marshal.PtrToStructure( ptrExpr32, typeof( EXPR ) );
                                var.misc.min_val.list[ i ].type = exprIn32.type;
                                var.misc.min_val.list[ i ].size = exprIn32.size;
                                // Of each value, only its d member is carried over, together with
                                // type and size.
                                var.misc.min_val.list[ i ].val.d = exprIn32.val.d;
                            }
                        }
                        // max_val is converted exactly like min_val, from its own list pointer and
                        // count.
                        var.misc.max_val.count = misc32.max_val.count;
                        var.misc.max_val.limit = misc32.max_val.limit;
                        var.misc.max_val.list = new EXPR[ var.misc.max_val.count ];
                        for ( int i = 0; i < var.misc.max_val.count; i++ )
                        {
                            var.misc.max_val.list[ i ].val = new val();
                        }
                        if ( misc32.max_val.list != IntPtr.Zero )
                        {
                            EXPR expr32 = new EXPR();
                            Int32 sizeExpr32 = Marshal.SizeOf( expr32 );
                            IntPtr ptrExpr32 = misc32.max_val.list;
                            for ( int i = 0; i < var.misc.max_val.count; i++, ptrExpr32 += sizeExpr32 )
                            {
                                EXPR exprIn32 = (EXPR) Marshal.PtrToStructure( ptrExpr32, typeof( EXPR ) );
                                var.misc.max_val.list[ i ].type = exprIn32.type;
                                var.misc.max_val.list[ i ].size = exprIn32.size;
                                var.misc.max_val.list[ i ].val.d = exprIn32.val.d;
                            }
                        }
                        // scale sits inline in the misc struct, so it is copied field by field
                        // with no pointer to follow.
                        var.misc.scale.type = misc32.scale.type;
                        var.misc.scale.size = misc32.scale.size;
                        var.misc.scale.val.d = misc32.scale.val.d;
                        var.misc.valid = misc32.valid;
                    }

                    attr.item = var;
                }
            }
            else if ( attrIn.item_type == (Int16) ItemType.RECORD )
            {
                // parse record attributes of the item
                if ( attrIn.item != IntPtr.Zero )
                {
                    // Record items carry a member list plus help and label strings, read from the
                    // same native block.
                    FLAT_RECORD32 record32 = (FLAT_RECORD32) Marshal.PtrToStructure( attrIn.item, typeof( FLAT_RECORD32 ) );
                    FLAT_RECORD record = new FLAT_RECORD();

                    record.id = record32.id;

                    record.masks.attr_avail = record32.masks.attr_avail;
                    record.masks.bin_exists = record32.masks.bin_exists;
                    record.masks.bin_hooked = record32.masks.bin_hooked;
                    record.masks.dynamic = record32.masks.dynamic;

                    record.members.count = record32.members.count;
                    record.members.limit = record32.members.limit;
                    // The array is sized by count even when the list pointer is zero, leaving
                    // default MEMBER entries in that case.
                    record.members.list = new MEMBER[ record.members.count ];
                    if ( record32.members.list != IntPtr.Zero )
                    {
                        // Members are read with the same stride scheme as enum values, stepping by
                        // the marshalled size of MEMBER32.
                        MEMBER32 member32 = new MEMBER32();
                        Int32 sizeMember32 = Marshal.SizeOf( member32 );
                        IntPtr ptrMember32 = record32.members.list;
                        for ( int i = 0; i < record.members.count; i++, ptrMember32 += sizeMember32 )
                        {
                            MEMBER32 memberIn32 = (MEMBER32) Marshal.PtrToStructure( ptrMember32, typeof( MEMBER32 ) );
                            record.members.list[ i ].evaled = memberIn32.evaled;
                            // name and the reference id and type are integers copied as they are.
                            record.members.list[ i ].name = memberIn32.name;
                            record.members.list[ i ].refence.id = memberIn32.refence.id;
                            record.members.list[ i ].refence.type = memberIn32.refence.type;
                            // A member's desc and help are set only when their pointer is
                            // non-zero; otherwise they keep MEMBER's default value.
                            if ( memberIn32.desc.str != IntPtr.Zero )
                            {
                                record.members.list[ i ].desc = Marshal.PtrToStringAnsi( memberIn32.desc.str, memberIn32.desc.len );
                            }
                            if ( memberIn32.help.str != IntPtr.Zero )
                            {
                                record.members.list[ i ].help = Marshal.PtrToStringAnsi( memberIn32.help.str, memberIn32.help.len );
                            }
                        }
                    }

                    if ( record32.help.str != IntPtr.Zero )
                    {
                        record.help = Marshal.PtrToStringAnsi( record32.help.str, record32.help.len );
                    }
                    else
                    {
                        record.help = "";
                    }

                    if ( record32.label.str != IntPtr.Zero )
                    {
                        record.label = Marshal.PtrToStringAnsi( record32.label.str, record32.label.len );
                    }
                    else
                    {
                        record.label = "";
                    }

                    record.resp_codes = record32.resp_codes;

                    attr.item = record;
                }
            }
            else if ( attrIn.item_type == (Int16) ItemType.ARRAY )
            {
                // parse array attributes of the item
                if ( attrIn.item != IntPtr.Zero )
                {
                    // Array items have no nested lists: only numbers and the help and label
                    // strings are converted.
                    FLAT_ARRAY32 array32 = (FLAT_ARRAY32) Marshal.PtrToStructure( attrIn.item, typeof( FLAT_ARRAY32 ) );
                    FLAT_ARRAY array = new FLAT_ARRAY();

                    array.id = array32.id;

                    array.masks.attr_avail = array32.masks.attr_avail;
                    array.masks.bin_exists = array32.masks.bin_exists;
                    array.masks.bin_hooked = array32.masks.bin_hooked;
                    array.masks.dynamic = array32.masks.dynamic;

                    array.num_of_elements = array32.num_of_elements;

                    if ( array32.help.str != IntPtr.Zero )
                    {
                        array.help = Marshal.PtrToStringAnsi( array32.help.str, array32.help.len );
                    }
                    else
                    {
                        array.help = "";
                    }

                    if ( array32.label.str != IntPtr.Zero )
                    {
                        array.label = Marshal.PtrToStringAnsi( array32.label.str, array32.label.len );
                    }
                    else
                    {
                        array.label = "";
                    }

                    array.type = array32.type;

                    array.resp_codes = array32.resp_codes;

                    attr.item = array;
                }
            }

            // By this point every string and list has been copied into managed objects, so nothing
            // in attr still refers to the native block. The free also runs on success when
            // item_type matched no branch.
            nifFreeObjectAttributes32( ref attrIn );

            // status equals SUCCESS here.
            return status;
        }

        /// <summary>
        /// Private constructor: the class offers only static members and cannot be instantiated.
        /// </summary>
        private attribute()
        {
        }

        private struct DEPBIN32
        {
            public OP_REF_LIST32 dep;
            public Int32 bin_size;
            public IntPtr bin_chunk;	/* pointer to a string of bytes */
        }

        /// <summary>
        /// Native layout of one record member, read from the members list by
        /// nifGetObjectAttributes. desc and help are pointer/length strings.
        /// </summary>
        public struct MEMBER32
        {
            public Int16 evaled;
            public Int32 name;
            public DESC_REF refence;
            public STRING32 desc;
            public STRING32 help;
        }

        /// <summary>
        /// SizeConst fixes the inline array at 288 Int16 values, so the native struct holds the
        /// errors in place after count rather than through a pointer.
        /// </summary>
        private struct RETURN_LIST32
        {
            public Int16 count;
            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 288 )]
            public Int16[] list;
        }

        /// <summary>
        /// A native string given as a pointer and a length in bytes. len is an Int16, so lengths
        /// above 32767 cannot be represented; flags is not read by the conversion.
        /// </summary>
        public struct STRING32
        {
            public IntPtr str;
            public Int16 len;
            public Int16 flags;
        }

        /// <summary>
        /// Top-level block filled by the native getter. item points at a FLAT_VAR32, FLAT_RECORD32
        /// or FLAT_ARRAY32 according to item_type, and errors is embedded inline after it.
        /// </summary>
        private struct nifAttributes_t32
        {
            public Int16 item_type;
            public IntPtr item;
            public RETURN_LIST32 errors;
        }

        /// <summary>
        /// Native layout of a variable item. help, label, display and edit are pointer/length
        /// strings, enums points at a list, and misc points at a FLAT_VAR_MISC32 or is zero.
        /// </summary>
        private struct FLAT_VAR32
        {
            public Int32 id;
            public FLAT_MASKS masks;
            public Int32 class_attr;
            public Int32 handling;
            public STRING32 help;
            public STRING32 label;
            public TYPE_SIZE type_size;
            public STRING32 display;
            public STRING32 edit;
            public ENUM_VALUE_LIST32 enums;
            public Int32 index_item_array;
            public Int32 resp_codes;
            public IntPtr depbin;
            public IntPtr actions;
            public IntPtr misc;
        }

        /// <summary>
        /// One element of the native enum list. The converter reads evaled, val, desc, help,
        /// func_class, status and actions from it.
        /// </summary>
        private struct ENUM_VALUE32
        {
            public Int16 evaled;
            public Int32 val;
            public STRING32 desc;
            public STRING32 help;
            public Int32 func_class;
            public BIT_ENUM_STATUS status;
            public Int32 actions;
        }

        /// <summary>
        /// Header of a native list of ENUM_VALUE32 elements: Int16 count and limit, then a pointer
        /// to count elements stored back to back.
        /// </summary>
        private struct ENUM_VALUE_LIST32
        {
            public Int16 count;
            public Int16 limit;
            public IntPtr list;
        }

        private struct OP_REF_LIST32
        {
            public Int16 count;
            public Int16 limit;
            public IntPtr list;
        }

        /// <summary>
        /// Same header shape for the record member list, whose elements are read as MEMBER32.
        /// </summary>
        private struct MEMBER_LIST32
        {
            public Int16 count;
            public Int16 limit;
            public IntPtr list;
        }

        /// <summary>
        /// Native layout of a record item. members is a list header, while help and label are
        /// pointer/length strings.
        /// </summary>
        private struct FLAT_RECORD32
        {
            public Int32 id;
            public FLAT_MASKS masks;
            public MEMBER_LIST32 members;
            public STRING32 help;
            public STRING32 label;
            public Int32 resp_codes;
            public IntPtr depbin;
        }

        /// <summary>
        /// Native layout of an array item. Apart from help and label, every field is read as a
        /// plain integer.
        /// </summary>
        private struct FLAT_ARRAY32
        {
            public Int32 id;
            public FLAT_MASKS masks;
            public Int32 num_of_elements;
            public STRING32 help;
            public STRING32 label;
            public Int32 type;
            public Int32 resp_codes;
            public IntPtr depbin;
        }

        /// <summary>
        /// List header for min and max values; the converter reads its elements as EXPR.
        /// </summary>
        private struct RANGE_DATA_LIST32
        {
            public Int16 count;
            public Int16 limit;
            public IntPtr list;
        }

        /// <summary>
        /// Optional variable details reached through FLAT_VAR32.misc. unit is a pointer/length
        /// string, min_val and max_val are list headers, and scale is an inline EXPR.
        /// </summary>
        private struct FLAT_VAR_MISC32
        {
            public STRING32 unit;
            public Int32 read_time_out;
            public Int32 write_time_out;
            public RANGE_DATA_LIST32 min_val;
            public RANGE_DATA_LIST32 max_val;
            public EXPR scale;
            public Int32 valid;
            public IntPtr depbin;
        }

        private struct FLAT_VAR_ACTIONS32
        {
            public ITEM_ID_LIST32 pre_edit_act;
            public ITEM_ID_LIST32 post_edit_act;
            public ITEM_ID_LIST32 pre_read_act;
            public ITEM_ID_LIST32 post_read_act;
            public ITEM_ID_LIST32 pre_write_act;
            public ITEM_ID_LIST32 post_write_act;
            public IntPtr depbin;
        }

        private struct ITEM_ID_LIST32
        {
            public Int16 count;
            public Int16 limit;
            public IntPtr list;
        }
    }
}
